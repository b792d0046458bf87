// Stand-in for Mono.Android's Android.Resource: framework resource ids (real values).
namespace Android
{
    public sealed partial class Resource
    {
        public sealed partial class Animation
        {
            public const int FadeIn = 17432576;
            public const int FadeOut = 17432577;
            public const int SlideInLeft = 17432578;
            public const int SlideOutRight = 17432579;
        }
        public sealed partial class Id
        {
            public const int Content = 16908290;
            public const int Empty = 16908292;
            public const int List = 16908298;
            public const int Home = 16908332;
        }
        public sealed partial class Style
        {
            public const int ThemeDeviceDefaultDialog = 16974126;
            public const int ThemeHoloLightDialogNoActionBar = 16973941;
        }
    }
}
