/*
 * Enables visual styles and default TextRenderer text drawing; both must run before the first
 * window is created.
 */
namespace LantaLin
{
    internal static class ApplicationConfiguration
    {
        /// <summary>
        ///  Initializes the application configuration.
        /// </summary>
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }    
    }
}
