/*
 * Routes message objects to registered subscribers by exact runtime type. Subscribers register
 * through AddSubscriber; NotifySubscribers then checks each message against every subscriber's
 * SubscribedMsgs and calls OnMessageReceived on the matches.
 */
using DordeRo.Domain.Inheritance;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DordeRo.Domain.Helpers.Websockets
{
    //https://softwareengineering.stackexchange.com/a/132681
    public class MessageHandler
    {
        private readonly List<IMsgSubscriber> subscribers;

        public List<IMsgSubscriber> Subscribers
        {
            get
            {
                return subscribers;
            }
        }

        public MessageHandler()
        {
            subscribers = new List<IMsgSubscriber>();
        }

        public void AddSubscriber(IMsgSubscriber subscriber)
        {
            // Duplicates are refused by the list's equality check, so one subscriber gets each
            // message once.
            if (!subscribers.Contains(subscriber))
            {
                subscribers.Add(subscriber);
            }
        }

        public async void NotifySubscribers(List<object> messages, List<Type> subsToIgnore = null)
        {                                    
            foreach (object msg in messages)
            {
                if (msg != null)
                {
                    Type msgType = msg.GetType();

                    if (msgType == typeof(Data.ConnectionMessagePair))
                    {
                        Data.ConnectionMessagePair message = msg as Data.ConnectionMessagePair;
                        // Matching uses the wrapped message's type, but subscribers still receive
                        // the whole pair.
                        msgType = message.Message.GetType();
                    }

                    // Types must match exactly, so a subclass message does not reach subscribers
                    // of its base type.
                    var typeSubscribers = Subscribers.ToArray().Where(x => x.SubscribedMsgs.Contains(msgType)).ToList();

                    foreach (var sub in typeSubscribers)
                    {
                        // Skipping is by the subscriber's exact runtime type.
                        if (subsToIgnore != null && subsToIgnore.Contains(sub.GetType())) continue;
                        try
                        {
                            sub.OnMessageReceived(msg);
                        }
                        catch (Exception ex)
                        {
                            // Errors are logged and swallowed so the remaining subscribers and
                            // messages still get delivered.
                            System.Diagnostics.Trace.TraceError(ex.ToString());
                        }
                    }                    
                }
            }
        }
    }
}
