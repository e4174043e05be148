// Stand-in for the Google Mobile Ads SDK's AdSize and AdPosition: a banner's size and place.
namespace GoogleMobileAds.Api
{
    /// <summary>The size of a banner.</summary>
    public class AdSize
    {
        /// <summary>The standard banner.</summary>
        public static readonly AdSize Banner = new AdSize();

        private AdSize()
        {
        }
    }

    /// <summary>Where on the screen a banner is placed.</summary>
    public enum AdPosition
    {
        Top,
    }
}
