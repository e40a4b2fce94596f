/*
 * Routes each of the three ribbon buttons to the matching call on the chart controller that
 * ThisAddIn creates at startup.
 */
using Microsoft.Office.Tools.Ribbon;

namespace ExcelAddIn1
{
    public partial class Ribbon1
    {
        private void newChart_btn_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.ChartController.OpenEmptyChartEditor();
        }

        private void editChart_btn_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.ChartController.OpenEditorWithSelectedShape();
        }

        private void updateChart_btn_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.ChartController.UpdateSelectedChart();
        }
    }
}
