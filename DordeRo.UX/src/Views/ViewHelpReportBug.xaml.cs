/*
 * Sends a bug report: the send button reads the email, name and message, returns silently unless
 * the email parses as a mail address and the name and message each have at least two characters,
 * and then passes them to MailerService.SubmitContactUs.
 */
using DordeRo.Domain.Helpers;
using System;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;

namespace DordeRo.UX.Views
{
    /// <summary>
    /// Interaction logic for ViewHelpReportBug.xaml
    /// </summary>
    public partial class ViewHelpReportBug : UserControl
    {
        public ViewHelpReportBug()
        {
            InitializeComponent();
        }

        private void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            var email = TbxEmail.Text;
            var name = TbxName.Text;
            var message = TbxMessage.Text;

            // validate
            if (!IsValidEmail(email)) { return; };
            // Failed checks give no feedback; for example, a one-character name such as "A" is
            // rejected.
            if (name.Length < 2) { return; };
            if (message.Length < 2) { return; };
            MailerService.SubmitContactUs(name, email, message);
        }

        private bool IsValidEmail(string emailaddress)
        {
            try
            {
                // The constructor parses the address; it throws FormatException for a malformed
                // address and ArgumentException for null or empty, and both become false.
                MailAddress m = new MailAddress(emailaddress);

                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
