namespace ExcelAddIn1
{
    partial class Ribbon1 : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        public Ribbon1()
        {
            InitializeComponent();
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.tab1 = new Microsoft.Office.Tools.Ribbon.RibbonTab();
            this.group1 = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.newChart_btn = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.editChart_btn = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.updateChart_btn = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.pastePP_chckBox = new Microsoft.Office.Tools.Ribbon.RibbonCheckBox();
            // 
            // tab1
            // 
            this.tab1.Groups.Add(this.group1);
            this.tab1.Label = "Диаграммы";
            this.tab1.Name = "tab1";
            // 
            // group1
            // 
            this.group1.Items.Add(this.newChart_btn);
            this.group1.Items.Add(this.editChart_btn);
            this.group1.Items.Add(this.updateChart_btn);
            this.group1.Items.Add(this.pastePP_chckBox);
            this.group1.Label = "Диаграммы";
            this.group1.Name = "group1";
            // 
            // newChart_btn
            // 
            this.newChart_btn.Label = "Новая диаграмма";
            this.newChart_btn.Name = "newChart_btn";
            this.newChart_btn.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.newChart_btn_Click);
            // 
            // editChart_btn
            // 
            this.editChart_btn.Label = "Редактировать";
            this.editChart_btn.Name = "editChart_btn";
            this.editChart_btn.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.editChart_btn_Click);
            // 
            // updateChart_btn
            // 
            this.updateChart_btn.Label = "Обновить из связи";
            this.updateChart_btn.Name = "updateChart_btn";
            this.updateChart_btn.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.updateChart_btn_Click);
            // 
            // pastePP_chckBox
            // 
            this.pastePP_chckBox.Label = "Копировать в PowerPoint";
            this.pastePP_chckBox.Name = "pastePP_chckBox";
            // 
            // Ribbon1
            // 
            this.Tabs.Add(this.tab1);
        }

        #endregion

        internal Microsoft.Office.Tools.Ribbon.RibbonTab tab1;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup group1;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton newChart_btn;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton editChart_btn;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton updateChart_btn;
        internal Microsoft.Office.Tools.Ribbon.RibbonCheckBox pastePP_chckBox;
    }
}
