// Stands in for XF.Material's XF.Material.Forms.Material (the library's start-up call); no renderer here.
using Xamarin.Forms;
using XF.Material.Forms.Resources;

namespace XF.Material.Forms
{
    /// <summary>
    /// Start-up of the material controls: keeps the application and the configuration that the
    /// controls read their colours from.
    /// </summary>
    public static class Material
    {
        /// <summary>Gets the application given to the last <see cref="Init(Application)"/>.</summary>
        public static Application Application { get; private set; }

        /// <summary>Gets the configuration given to the last Init (an empty one when none was given).</summary>
        public static MaterialConfiguration Configuration { get; private set; } = new MaterialConfiguration();

        public static void Init(Application app)
        {
            Application = app;
        }

        public static void Init(Application app, MaterialConfiguration materialResource)
        {
            Application = app;
            Configuration = materialResource ?? new MaterialConfiguration();
        }
    }
}
