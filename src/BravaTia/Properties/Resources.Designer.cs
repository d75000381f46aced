namespace BravaTia.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("BravaTia.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap _1pnlTest_BackgroundImage
        {
            get { return (Bitmap)ResourceManager.GetObject("_1pnlTest_BackgroundImage", resourceCulture); }
        }

        internal static Icon ConcordsLogo
        {
            get { return (Icon)ResourceManager.GetObject("ConcordsLogo", resourceCulture); }
        }

        internal static Bitmap labelExit_Image
        {
            get { return (Bitmap)ResourceManager.GetObject("labelExit_Image", resourceCulture); }
        }

        internal static Bitmap labelExit2_Image
        {
            get { return (Bitmap)ResourceManager.GetObject("labelExit2_Image", resourceCulture); }
        }

        internal static Bitmap labelForget_Image
        {
            get { return (Bitmap)ResourceManager.GetObject("labelForget_Image", resourceCulture); }
        }

        internal static Bitmap labelForget2_Image
        {
            get { return (Bitmap)ResourceManager.GetObject("labelForget2_Image", resourceCulture); }
        }

        internal static Bitmap labelLogin_Image
        {
            get { return (Bitmap)ResourceManager.GetObject("labelLogin_Image", resourceCulture); }
        }

        internal static Bitmap labelLogin2_Image
        {
            get { return (Bitmap)ResourceManager.GetObject("labelLogin2_Image", resourceCulture); }
        }

        internal static Bitmap labelSetup_Image
        {
            get { return (Bitmap)ResourceManager.GetObject("labelSetup_Image", resourceCulture); }
        }

        internal static Bitmap labelSetup2_Image
        {
            get { return (Bitmap)ResourceManager.GetObject("labelSetup2_Image", resourceCulture); }
        }

        internal static Bitmap pnlTest_BackgroundImage
        {
            get { return (Bitmap)ResourceManager.GetObject("pnlTest_BackgroundImage", resourceCulture); }
        }

        internal static Bitmap pnlTest_BackgroundImage_20211005
        {
            get { return (Bitmap)ResourceManager.GetObject("pnlTest_BackgroundImage_20211005", resourceCulture); }
        }
    }
}
