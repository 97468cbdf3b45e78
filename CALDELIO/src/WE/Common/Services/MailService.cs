/*
 * Sends HTML mail over SMTP using host, port, sender and optional credentials held on the
 * instance. SendMail checks the inputs, builds an SmtpClient and a MailMessage, and keeps only
 * recipient addresses that match a simple pattern. It then starts a new thread to do the sending,
 * so the call returns before delivery happens.
 */
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace WE.Common.Services
{
    public class MailService
    {
        public string Smtp { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string From { get; set; }
        public bool EnableSsl { get; set; }

        /// <summary>
        /// This overload leaves UserName and Password null, so SendMail sets no credentials.
        /// </summary>
        public MailService(string Smtp, int Port, bool EnableSsl, string From)
        {
            this.Smtp = Smtp;
            this.Port = Port;
            this.From = From;
            this.EnableSsl = EnableSsl;
        }

        public MailService(string Smtp, int Port, bool EnableSsl, string From, string UserName, string Password)
            : this(Smtp, Port, EnableSsl, From)
        {
            this.UserName = UserName;
            this.Password = Password;
        }

        public void SendMail(IEnumerable<string> MailsTo, string Subject, string Body, IEnumerable<Attachment>? Attachments = null)
        {
            try
            {
                // If there are no recipients or the host or sender is empty, nothing is sent and
                // no exception is raised.
                if (MailsTo.Count() != 0 && !String.IsNullOrEmpty(Smtp) && !String.IsNullOrEmpty(From))
                {
                    SmtpClient smtp = new SmtpClient(Smtp);
                    smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                    smtp.EnableSsl = EnableSsl;
                    // The port and the credentials are applied only when Port is positive;
                    // otherwise the client keeps its default port and sends without credentials.
                    if (Port > 0)
                    {
                        smtp.Port = Port;
                        if (!String.IsNullOrEmpty(UserName) && !String.IsNullOrEmpty(Password))
                        {
                            smtp.Credentials = new NetworkCredential(UserName, Password);
                        }
                    }
                    MailMessage mail = new MailMessage();

                    foreach (var itm in MailsTo.SelectMany(m => m.Split(';')))
                    {
                        // The pattern needs exactly one '@', no whitespace and a dot after the
                        // '@'. A match taking over 250 ms throws a timeout exception.
                        if (!string.IsNullOrWhiteSpace(itm) && Regex.IsMatch(itm, @"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)))
                        {
                            mail.To.Add(new MailAddress(itm));
                        }
                    }
                    // When no address passes the check, the method returns without sending.
                    if (mail.To.Count == 0)
                    {
                        return;
                    }
                    mail.IsBodyHtml = true;
                    mail.Subject = Subject;
                    mail.Body = Body;
                    mail.From = new MailAddress(From);
                    // Null attachments are skipped.
                    if (Attachments != null && Attachments.Count() != 0)
                    {
                        foreach (var itm in Attachments)
                        {
                            if (itm != null)
                            {
                                mail.Attachments.Add(itm);
                            }
                        }
                    }
                    // The thread catches every exception from Send, so delivery failures never
                    // reach the caller.
                    new Thread(() =>
                    {
                        try
                        {
                            smtp.Send(mail);
                        }
                        catch { }

                    }).Start();
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
