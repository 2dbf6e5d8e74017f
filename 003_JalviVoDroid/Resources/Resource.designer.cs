// The ids of the Android resources in this folder, as the Android build generates them.
namespace JalviVo.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int ic_stat_ralronex_icon = 0x7f020000;
            public const int iconimage = 0x7f020001;
        }

        public partial class Mipmap
        {
            public const int ic_launcher = 0x7f030000;
        }

        public partial class Layout
        {
            public const int Toolbar = 0x7f040000;
        }

        public partial class String
        {
            public const int ApplicationName = 0x7f050000;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f060000;
            public const int SplashTheme = 0x7f060001;
        }

        public partial class Id
        {
            public const int Toolbar = 0x7f070000;
        }
    }
}
