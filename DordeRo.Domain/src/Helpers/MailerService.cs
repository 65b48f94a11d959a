using System;
using System.Net;
using System.Net.Mail;

namespace DordeRo.Domain.Helpers
{
    /// <summary>
    /// Sends e-mail through the SMTP server of the "mail" settings. A mail that cannot be sent is
    /// logged and dropped.
    /// </summary>
    public static class MailerService
    {
        public class MailerSettings
        {
            public string Host { get; set; }
            public int Port { get; set; }
            public bool EnableSsl { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            public string From { get; set; }
            /// <summary>
            /// Receives what users send through the contact and bug report forms.
            /// </summary>
            public string ContactAddress { get; set; }
            /// <summary>
            /// Receives the trade notifications.
            /// </summary>
            public string NotificationAddress { get; set; }
        }

        /// <summary>
        /// Sends a user's message to the contact address; replies go to the user's e-mail.
        /// </summary>
        public static void SubmitContactUs(string name, string email, string message)
        {
            Send(settings => settings.ContactAddress, $"Contact from {name}", $"{name} <{email}>\r\n\r\n{message}", email);
        }

        /// <summary>
        /// Sends a notification about the given trading account to the notification address.
        /// </summary>
        public static void SendTradeNotification(string account, string title, string body)
        {
            Send(settings => settings.NotificationAddress, $"{account}: {title}", body, null);
        }

        private static void Send(Func<MailerSettings, string> to, string subject, string body, string replyTo)
        {
            try
            {
                MailerSettings settings = SettingsService.LoadSettingsConfig("mail", new MailerSettings() { Port = 587, EnableSsl = true });
                using (MailMessage mail = new MailMessage(settings.From, to(settings), subject, body))
                using (SmtpClient client = new SmtpClient(settings.Host, settings.Port))
                {
                    if (replyTo != null)
                    {
                        mail.ReplyToList.Add(replyTo);
                    }
                    client.EnableSsl = settings.EnableSsl;
                    client.Credentials = new NetworkCredential(settings.Username, settings.Password);
                    client.Send(mail);
                }
            }
            catch (Exception e)
            {
                new LogMessenger("Main").AppendError($"E-mail \"{subject}\" could not be sent: {e.Message}");
            }
        }
    }
}
