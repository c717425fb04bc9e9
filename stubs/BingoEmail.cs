// Replacement for the outside library Bingo.Infrastructure.Emails (no registry serves it): the members the page calls.
// Mono's SmtpClient ignores Web.config's delivery method, so Send hands it on.
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;
using System.Web.Hosting;

namespace Bingo.Infrastructure.Emails
{
    public class MailServer
    {
        public static readonly MailServer Instance = new MailServer();

        public BingoEmail CreateBingoEmail(string account) =>
            new BingoEmail { From = new MailAddress(account + "@" + ConfigurationManager.AppSettings["MailDomain"]) };
    }

    public class BingoEmail
    {
        public MailAddress From { get; internal set; }

        // The template's first line is the subject, the rest the body; {key} is filled from the model.
        public void Send(MailAddress to, string template, Dictionary<string, string> model)
        {
            string text = File.ReadAllText(HostingEnvironment.MapPath("~/App_Data/EmailTemplates/" + template + ".txt"));
            foreach (KeyValuePair<string, string> pair in model)
                text = text.Replace("{" + pair.Key + "}", pair.Value);
            string[] parts = text.Split(new[] { '\n' }, 2);
            var settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            using (var client = new SmtpClient { DeliveryMethod = settings.DeliveryMethod, PickupDirectoryLocation = settings.SpecifiedPickupDirectory.PickupDirectoryLocation })
                client.Send(new MailMessage(From, to) { Subject = parts[0].Trim(), Body = parts[1] });
        }
    }
}
