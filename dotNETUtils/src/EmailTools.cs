using System.Net.Mail;

namespace dotNETUtils
{
    public static class EmailTools
    {
        /// <summary>
        /// Sends the mail by the SMTP settings of the program's config file
        /// (system.net/mailSettings/smtp, read by SmtpClient()). cc and attachments may be null.
        /// </summary>
        public static void GenerateEmail(string from, string to, string cc, string subject, string body, string[] attachments)
        {
            using (MailMessage message = new MailMessage(from, to, subject, body))
            using (SmtpClient client = new SmtpClient())
            {
                if (cc != null)
                    message.CC.Add(cc);
                if (attachments != null)
                {
                    foreach (string file in attachments)
                        message.Attachments.Add(new Attachment(file));
                }
                client.Send(message);
            }
        }
    }
}
