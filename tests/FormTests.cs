using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using DomainStatistics;
using Xunit;

// The program's jobs, through its form as Program creates it, against the S3 stand-in at
// AWS_ENDPOINT_URL_S3. Modal dialogs are answered from a timer, as a user would answer them.
public class FormTests : IDisposable
{
    private readonly Queue<string> answers = new Queue<string>();
    private readonly List<string> messages = new List<string>();
    /// <summary>
    /// A Windows Forms timer ticks inside the message loop of a modal message box or save dialog,
    /// so it can answer them while the test waits on that call.
    /// </summary>
    private readonly Timer answerer = new Timer { Interval = 100 };
    private frmDomainStatistics form;

    static FormTests()
    {
        using (var web = new WebClient())
        {
            foreach (string key in new[] { "alice@abc.com/", "alice@abc.com/Emails/1.eml", "alice@abc.com/Emails/2.eml",
                "alice@abc.com/Emails/old/3.eml", "alice@abc.com/MyFolder/a.txt", "alice@abc.com/MyFolder/sub/b.txt",
                "bob@abc.com/", "bob@abc.com/Emails/1.eml", "dave@abc.co.uk/", "dave@abc.co.uk/MyFolder/x.txt",
                "erin@xyz.org/", "erin@xyz.org/Emails/1.eml", "gina@abcxcom.net/" })
            {
                web.UploadString(Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3") + "/quatefeneu/" + key, "PUT", "");
            }
        }
    }

    public FormTests()
    {
        answerer.Tick += AnswerDialog;
        answerer.Start();
    }

    public void Dispose()
    {
        // Closing the form asks for confirmation, so a Yes is queued first.
        answers.Enqueue("Yes");
        form?.Close();
        answerer.Dispose();
    }

    [Fact]
    public void WindowOpensFromTheShippedConfigConnected()
    {
        Open();

        Assert.Equal("Connected to Internet", Get<Label>("lblInternetStatus").Text);
    }

    [Fact]
    public void UnreachableCheckAddressStopsSearchUntilTheTimerFindsItAnswering()
    {
        // The listener only claims a free port and is stopped, so nothing answers at that address.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        Open("connectionCheckAddress", address);

        Assert.Equal("Not Connected to Internet", Get<Label>("lblInternetStatus").Text);
        Search("abc.com");
        Assert.Equal(new[] { "No internet connection found!" }, messages);
        Assert.Empty(Rows());

        using (var listener = new HttpListener())
        {
            listener.Prefixes.Add(address);
            listener.Start();
            // Every request gets an empty reply. Once the listener is disposed, GetContext throws
            // and the loop ends.
            Task.Run(() => { while (true) listener.GetContext().Response.Close(); });
            DateTime end = DateTime.Now.AddSeconds(5);
            // Pumping messages lets the form's own check run, for at most 5 seconds.
            while (Get<Label>("lblInternetStatus").Text != "Connected to Internet" && DateTime.Now < end)
            {
                Application.DoEvents();
            }
        }

        Assert.Equal("Connected to Internet", Get<Label>("lblInternetStatus").Text);
    }

    [Fact]
    public void ClosingAsksAndStaysOpenOnNoAndClosesOnYes()
    {
        Open();

        answers.Enqueue("No");
        form.Close();
        Assert.Equal(new[] { "Are you sure you want to exit?" }, messages);
        Assert.True(form.Visible);

        answers.Enqueue("Yes");
        form.Close();
        Assert.True(form.IsDisposed);
        // Cleared so that Dispose does not close the form again.
        form = null;
    }

    [Fact]
    public void SearchListsMatchingFoldersWithTheirFileCounts()
    {
        Open();
        // Moving the form shows that the label and bar positions do not depend on its place on the
        // screen.
        form.Top = 300;
        Search("abc.com");

        // alice's 2 emails are Emails/1.eml and 2.eml, leaving out old/3.eml. Her 2 files are
        // a.txt and sub/b.txt under MyFolder.
        Assert.Equal(new[] { "1,alice@abc.com,2,2", "2,bob@abc.com,1,0" }, Rows());
        Assert.Equal("Number of Emails Matched with '@abc.com' : 2", Get<Label>("lblEmailsMatched").Text);
        Assert.Equal(100, Get<ProgressBar>("progressBar").Value);
        Assert.Empty(messages);
        // The status label and the bar sit above the domain box wherever the form is on the screen.
        int boxTop = Get<Panel>("pnlDomain").Top + Get<Panel>("pnlDomainControls").Top + Get<TextBox>("txtEnterDomain").Top;
        Assert.True(Get<Label>("lblStatus").Bottom <= boxTop);
        Assert.True(Get<ProgressBar>("progressBar").Bottom <= boxTop);
    }

    [Fact]
    public void SearchRefusedByS3SaysSoAndStopsWaiting()
    {
        // The access key WRONGKEY, encrypted as the config's keys are.
        Open("accessKey", "U2AtoLMxH8/enoV+ecIrhI+GKJ/FlNdKIIlPtkhlD4T=");
        Search("abc.com");

        Assert.Equal(new[] { "Unable to fetch data. Please try again." }, messages);
        Assert.False(Get<Label>("lblStatus").Visible);
        Assert.Empty(Rows());
    }

    [Fact]
    public void GoIsDisabledWhileTheBoxIsEmpty()
    {
        Open();
        Assert.False(Get<Button>("btnGo").Enabled);

        Get<TextBox>("txtEnterDomain").Text = "abc.com";
        Assert.True(Get<Button>("btnGo").Enabled);

        Get<TextBox>("txtEnterDomain").Text = "";
        Assert.False(Get<Button>("btnGo").Enabled);
    }

    [Fact]
    public void DomainMatchesOnlyWhereAWordEnds()
    {
        Open();

        Search("abc.co");
        Assert.Equal(new[] { "1,dave@abc.co.uk,0,1" }, Rows());

        // A leading @ and upper case still find the same folder.
        Search("@ABC.co");
        Assert.Equal(new[] { "1,dave@abc.co.uk,0,1" }, Rows());

        Search("abc.com[");
        Assert.Empty(Rows());
    }

    [Fact]
    public void DomainWithNoFolderShowsZeroAndSaysSo()
    {
        Open();
        Search("nomatch.net");

        Assert.Empty(Rows());
        Assert.Equal("Number of Emails Matched with '@nomatch.net' : 0", Get<Label>("lblEmailsMatched").Text);
        Assert.Equal(new[] { "No Emails matched with '@nomatch.net'" }, messages);
    }

    [Fact]
    public void ExportWritesLabelHeadersAndRowsToTheNameWithCsvAdded()
    {
        Open();
        Search("abc.com");
        string fileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        // The name has no extension and the save dialog adds none, so the .csv read back below
        // comes from the form.
        answers.Enqueue(fileName);
        Get<Button>("btnExport").PerformClick();

        // The form's separator follows the current culture, so the expected lines do too.
        string separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        Assert.Equal(new[] { "Saved file successfully!" }, messages);
        Assert.Equal(new[]
        {
            separator + "Number of Emails Matched with '@abc.com' : 2" + separator,
            string.Join(separator, "\"No\"", "\"Email Address\"", "\"No. of Emails Sent\"", "\"No. of Files\""),
            string.Join(separator, "\"1\"", "\"alice@abc.com\"", "\"2\"", "\"2\""),
            string.Join(separator, "\"2\"", "\"bob@abc.com\"", "\"1\"", "\"0\"")
        }, File.ReadAllLines(fileName + ".csv"));
    }

    // Opens the form from the shipped config, or from a copy of it with one element's value replaced.
    private void Open(string element = null, string value = null)
    {
        string directory = Environment.CurrentDirectory;
        if (element != null)
        {
            string config = File.ReadAllText("DomainStatistics.config");
            // The form is built while the temporary directory is current, so it reads the changed
            // copy. The directory is restored right after.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // Every occurrence of the element's text is replaced. A $ in the value would be read
            // as a substitution.
            File.WriteAllText("DomainStatistics.config", Regex.Replace(config, "(?<=<" + element + ">)[^<]*", value));
        }

        form = new frmDomainStatistics();
        Environment.CurrentDirectory = directory;
        form.Show();
    }

    private T Get<T>(string name)
    {
        return (T)typeof(frmDomainStatistics).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    private void Search(string domain)
    {
        Get<TextBox>("txtEnterDomain").Text = domain;
        Get<Button>("btnGo").PerformClick();
    }

    private string[] Rows()
    {
        return Get<DataGridView>("dgvResults").Rows.Cast<DataGridViewRow>()
            .Select(row => string.Join(",", row.Cells.Cast<DataGridViewCell>().Select(cell => cell.Value))).ToArray();
    }

    // A message box is noted and answered with the next button queued (OK if none); the save
    // dialog gets the next queued name typed into its active file name box, then Save.
    private void AnswerDialog(object sender, EventArgs e)
    {
        // Any open form other than the one under test is taken to be the dialog.
        Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open != form);
        if (dialog == null)
        {
            return;
        }

        string answer = answers.Count > 0 ? answers.Dequeue() : "OK";
        // Only message boxes have this field, so any other dialog is treated as the save dialog.
        FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
        if (text != null)
        {
            messages.Add((string)text.GetValue(dialog));
        }
        else
        {
            // The active control is taken to be the file name box.
            dialog.ActiveControl.Text = answer;
            answer = "Save";
        }

        // First throws when no button carries the queued text.
        Descendants(dialog).OfType<Button>().First(button => button.Text == answer).PerformClick();
    }

    private static IEnumerable<Control> Descendants(Control control)
    {
        return control.Controls.Cast<Control>().SelectMany(child => Descendants(child).Prepend(child));
    }
}
