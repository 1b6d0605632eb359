using System.Text;


namespace BrareRio
{
    public static class ResourceHelper
    {
        /// <summary>
        /// Returns null if the resource is missing or not a PNG, because any exception is
        /// swallowed; only the first frame is returned.
        /// </summary>
        public static System.Windows.Media.ImageSource GetEmbeddedPng(System.Reflection.Assembly app, string imagePath)
        {
            try
            {
                System.IO.Stream s = app.GetManifestResourceStream(imagePath);
                System.Windows.Media.Imaging.PngBitmapDecoder pngDecoder = new System.Windows.Media.Imaging.PngBitmapDecoder(s, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.Default);
                return pngDecoder.Frames[0];
            }
            catch
            {
            }
            return null;
        }
    } // end of class ResourceHelper

    public sealed class ResourceProvider
    {
        /// <summary>
        /// The language setting "0" selects German; every other value, including null, selects
        /// English.
        /// </summary>
        public ResourceProvider(string baseName, System.Reflection.Assembly asmbly)
        {
            m_rm = new System.Resources.ResourceManager(baseName, asmbly);
            var lang = Registry.readBrarerioLanguage();

            // for brarerio generated OTD dialogs, 
            if (lang == "0")
            {
                //  use german
                this.setCultureOverride(System.Globalization.CultureInfo.GetCultureInfo("de"));
            }
            else
            {
                //  else english
                this.setCultureOverride(System.Globalization.CultureInfo.GetCultureInfo("en"));
            }

            return;
        }

        public void setCultureOverride(System.Globalization.CultureInfo ci)
        {
            m_cultureOverride = ci;
        }

        /// <summary>
        /// With an override set, lookups ignore the thread's UI culture; the constructor always
        /// sets one.
        /// </summary>
        public string GetString(string name)
        {
            if (m_cultureOverride != null)
            {
                return m_rm.GetString(name, m_cultureOverride);
            }
            else
            {
                return m_rm.GetString(name);
            }
        }

        System.Resources.ResourceManager m_rm;
        private System.Globalization.CultureInfo m_cultureOverride;
    }

    // Wrapper
    public sealed class PureMgdUtilsResourceMgr
    {
        /// <summary>
        /// Lazy creation is not thread-safe and relies on main-thread use, like the parameter
        /// provider.
        /// </summary>
        private static PureMgdUtilsResourceMgr s_instance;

        private ResourceProvider m_rm;

        // we dont need this provider to be multithreadsafe as far as 
        // i c at this pt of time. in all revit instances the provider will be called by the
        // main thread only. for this case static initialisation in singleton is absolutely sufficient.
        public static PureMgdUtilsResourceMgr instance()
        {
            if (s_instance == null)
            {
                s_instance = new PureMgdUtilsResourceMgr();
            }
            return s_instance;
        }

        private PureMgdUtilsResourceMgr() 
        {
            m_rm = new ResourceProvider("BrareRio.Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());
        }

        public ResourceProvider getProvider()
        {
            return m_rm;
        }
    }
}
