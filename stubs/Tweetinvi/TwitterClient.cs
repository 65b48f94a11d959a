// Stand-in for Tweetinvi (Twitter client library, not served by any registry). The Twitter service
// cannot be had, so every request fails as an unreachable service would; no tweets are made up.
using System.Net;
using System.Threading.Tasks;
using Tweetinvi.Models;

namespace Tweetinvi
{
    public class TwitterClient
    {
        public SearchClient Search { get; } = new SearchClient();
        public UsersClient Users { get; } = new UsersClient();
        public TimelinesClient Timelines { get; } = new TimelinesClient();

        public TwitterClient(TwitterCredentials credentials)
        {
        }

        internal static Task<T> Unreachable<T>()
        {
            return Task.FromException<T>(new WebException("The Twitter service cannot be reached.", WebExceptionStatus.ConnectFailure));
        }
    }

    public class SearchClient
    {
        public Task<ITweet[]> SearchTweetsAsync(string query)
        {
            return TwitterClient.Unreachable<ITweet[]>();
        }
    }

    public class UsersClient
    {
        public Task<IUser> GetUserAsync(string username)
        {
            return TwitterClient.Unreachable<IUser>();
        }
    }

    public class TimelinesClient
    {
        public Task<ITweet[]> GetUserTimelineAsync(string username)
        {
            return TwitterClient.Unreachable<ITweet[]>();
        }
    }
}
