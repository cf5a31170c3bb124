// Replacement of the maker's e-mail module (Talrenia.EmailNote): an e-mail client that renders a
// named Razor template with the view bag (RazorLight), builds the message (MimeKit) and delivers
// it as an .eml file into a pickup folder, the stand-in for the mail server.
using System.Dynamic;
using MimeKit;
using RazorLight;

namespace Talrenia.EmailNote.Helpers;

[AttributeUsage(AttributeTargets.Class)]
public class EmailViewModelAttribute : Attribute { }

public interface IConfigurationSettings<TKey> where TKey : struct, IEquatable<TKey>
{
    string SenderAddress { get; }
    string PickupFolder { get; }
    string TemplateFolder { get; }
}

public class EmailConfigurationSettings<TKey> : IConfigurationSettings<TKey> where TKey : struct, IEquatable<TKey>
{
    public string SenderAddress { get; set; }
    public string PickupFolder { get; set; }
    public string TemplateFolder { get; set; }
}

public class TableLink<TKey> where TKey : struct, IEquatable<TKey>
{
    public TableLink(string tableName, TKey recordID)
    {
        TableName = tableName;
        RecordID = recordID;
    }

    public string TableName { get; }
    public TKey RecordID { get; }
}

public class EmailAttachment
{
    public string FileName { get; set; }
    public byte[] Data { get; set; }
}

public class TemplatedEmailRazorOptions<TKey> where TKey : struct, IEquatable<TKey>
{
    public TemplatedEmailRazorOptions(IConfigurationSettings<TKey> settings, string templateName)
    {
        Settings = settings;
        TemplateName = templateName;
    }

    public IConfigurationSettings<TKey> Settings { get; }
    public string TemplateName { get; }
    public Dictionary<string, object> ViewBag { get; set; } = new();
    public List<string> EmailAddress { get; set; } = new();
    public List<EmailAttachment> Attachments { get; set; } = new();
    public List<TableLink<TKey>> TableLinks { get; set; } = new();
}

public interface IEmailClient<TKey> where TKey : struct, IEquatable<TKey>
{
    Task<IConfigurationSettings<TKey>> GetConfigurationSettings(string settingsName = null);

    /// <summary>Sends the rendered template; throws when the message has no recipient.</summary>
    Task<string> TemplatedEmailRazor(TemplatedEmailRazorOptions<TKey> options);
}

public class PickupFolderEmailClient<TKey> : IEmailClient<TKey> where TKey : struct, IEquatable<TKey>
{
    private readonly IConfigurationSettings<TKey> settings;

    public PickupFolderEmailClient(IConfigurationSettings<TKey> settings)
    {
        this.settings = settings;
    }

    public Task<IConfigurationSettings<TKey>> GetConfigurationSettings(string settingsName = null) => Task.FromResult(settings);

    /// <summary>
    /// Renders "TemplateFolder/TemplateName.cshtml"; its first line, "Subject: ...", is the
    /// subject and the rest the HTML body. Returns the path of the .eml file written.
    /// </summary>
    public async Task<string> TemplatedEmailRazor(TemplatedEmailRazorOptions<TKey> options)
    {
        var recipients = options.EmailAddress.Where(a => !string.IsNullOrWhiteSpace(a)).ToList();
        if (recipients.Count == 0) throw new InvalidOperationException("The e-mail has no recipient.");

        var config = options.Settings ?? settings;
        var engine = new RazorLightEngineBuilder()
            .UseFileSystemProject(Path.GetFullPath(config.TemplateFolder))
            .UseMemoryCachingProvider()
            .Build();
        var viewBag = new ExpandoObject();
        foreach (var pair in options.ViewBag) ((IDictionary<string, object>)viewBag)[pair.Key] = pair.Value;
        var rendered = await engine.CompileRenderAsync<object>(options.TemplateName + ".cshtml", null, viewBag);

        var lines = rendered.TrimStart().Split('\n', 2);
        var message = new MimeMessage();
        message.From.Add(MailboxAddress.Parse(config.SenderAddress));
        foreach (var address in recipients) message.To.Add(MailboxAddress.Parse(address));
        message.Subject = lines[0].StartsWith("Subject:") ? lines[0].Substring(8).Trim() : options.TemplateName;
        foreach (var link in options.TableLinks) message.Headers.Add("X-Table-Link", $"{link.TableName}:{link.RecordID}");

        var body = new BodyBuilder { HtmlBody = lines[0].StartsWith("Subject:") && lines.Length > 1 ? lines[1].Trim() : rendered.Trim() };
        foreach (var attachment in options.Attachments ?? new List<EmailAttachment>())
            body.Attachments.Add(attachment.FileName, attachment.Data ?? Array.Empty<byte>());
        message.Body = body.ToMessageBody();

        Directory.CreateDirectory(config.PickupFolder);
        var path = Path.Combine(config.PickupFolder, $"{DateTime.Now:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.eml");
        await message.WriteToAsync(path);
        return path;
    }
}
