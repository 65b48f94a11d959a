/*
 * Wraps a Tweetinvi TwitterClient built once in the constructor from four fixed credentials. Three
 * async lookups pass straight through to it: keyword search, a user's profile description and a
 * user's timeline. Each awaits a single client call and returns its result without filtering or
 * logging.
 */
using DordeRo.Domain.Helpers;
using Tweetinvi;
using Tweetinvi.Models;
using System;
using System.Threading.Tasks;

namespace DordeRo.Domain.Brokers.APIConnectors
{
    public static partial class APIConnector
    {
        public class Twitter
        {
            private const string OAuthConsumerKey = "YOUR_TWITTER_CONSUMER_KEY";
            private const string OAuthConsumerSecret = "YOUR_TWITTER_CONSUMER_SECRET";
            private const string AccessToken = "YOUR_TWITTER_ACCESS_TOKEN";
            private const string AccessTokenSecret = "YOUR_TWITTER_ACCESS_TOKEN_SECRET";

            /// <summary>
            /// Created once per instance and reused by every lookup.
            /// </summary>
            private TwitterClient Client { get; set; }
            public LogMessenger Log { get; set; }

            public Twitter(LogMessenger log)
            {
                Log = log;

                var tokens = new TwitterCredentials(OAuthConsumerKey, OAuthConsumerSecret, AccessToken, AccessTokenSecret);
                Client = new TwitterClient(tokens);
            }

            public async Task<ITweet[]> GetTweets(string keyWord)
            {
                ITweet[] tweets = await Client.Search.SearchTweetsAsync(keyWord);
                return tweets;
            }

            public async Task<string> GetUserDescription(string username)
            {
                IUser user = await Client.Users.GetUserAsync(username);
                return user.Description;
            }

            public async Task<ITweet[]> GetUserTweets(string username)
            {
                ITweet[] tweets = await Client.Timelines.GetUserTimelineAsync(username);
                return tweets;
            }
        }
    }
}
