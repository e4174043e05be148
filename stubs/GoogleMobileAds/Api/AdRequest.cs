// Stand-in for the Google Mobile Ads SDK's AdRequest: an empty request made by its Builder.
namespace GoogleMobileAds.Api
{
    /// <summary>A request for an ad; carries nothing in the stand-in.</summary>
    public class AdRequest
    {
        private AdRequest()
        {
        }

        /// <summary>Builds an AdRequest.</summary>
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }
}
