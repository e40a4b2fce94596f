using System.ComponentModel;

namespace Slider.Common.UtilEnum
{
    public enum CheckVersionResult
    {
        /// <summary>
        /// Неподдерживаемая версия PowerPoint.
        /// </summary>
        [Description("Неподдерживаемая версия PowerPoint")]
        PowerPointOld,

        /// <summary>
        /// Устаревшая версия.
        /// </summary>
        [Description("Устаревшая версия")]
        Old,

        /// <summary>
        /// Актуальная версия.
        /// </summary>
        [Description("Актуальная версия")]
        Actual,
    }
}
