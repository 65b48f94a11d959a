// Stand-in for Tweetinvi.Models (Twitter client library, not served by any registry): the credential
// and result types the code names.
namespace Tweetinvi.Models
{
    public class TwitterCredentials
    {
        public TwitterCredentials(string consumerKey, string consumerSecret, string accessToken, string accessTokenSecret)
        {
        }
    }

    public interface ITweet
    {
    }

    public interface IUser
    {
        string Description { get; }
    }
}
