namespace TelriTix.Mobile.Common.Models
{
    public class Splash
    {
        public bool   OpenMenuOnLaunch         { get; set; }
        public string BackgroundImage          { get; set; } = "splash.jpg";
        public string LogoImage                { get; set; } = "startup.png";
        public bool   AnimationPageTransitions { get; set; }
        public bool   OpenMenuOnBackNavigation { get; set; }

        /// <summary>
        /// Each access builds a new instance, so callers can change it without affecting later
        /// defaults.
        /// </summary>
        public static Splash Default => new Splash();
    }
}
