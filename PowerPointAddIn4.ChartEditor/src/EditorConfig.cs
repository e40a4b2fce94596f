/*
 * Per-editor settings: background mode and the two auth settings copied in.
 */
namespace PowerPointAddIn4.ChartEditor
{
    public class EditorConfig
    {
        public bool IsBackground { get; set; }
        public string AuthType { get; set; }
        public string CredentialsType { get; set; }
    }
}
