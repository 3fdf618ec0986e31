using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.IO;
using Amazon.S3.Model;
using IxreLio;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace DomainStatistics
{
    public partial class frmDomainStatistics : Form
    {
        private Panel pnlMain;
        private Label lblInternetStatus;
        private Label lblStatus;
        private ProgressBar progressBar;
        private Panel pnlDomain;
        private Panel pnlDomainControls;
        private Label lblEnterDomain;
        private Label lblProgressPercent;
        private TextBox txtEnterDomain;
        private Button btnGo;
        private Label lblEmailsMatched;
        private DataGridView dgvResults;
        private Button btnExport;
        private string accessKey;
        private string secretAccessKey;
        private string connectionCheckAddress = "http://clients3.google.com/generate_204";
        private AmazonS3Client client;

        /// <summary>
        /// Builds every control in code and only sets their properties here; sizes and positions
        /// depend on the client area and are set in the Load handler. The S3 keys are read from the
        /// config file, so a missing file makes this constructor throw.
        /// </summary>
        public frmDomainStatistics()
        {
            InitializeComponent();
            
            pnlMain = new Panel
            {
                AutoScroll = false
            };

            lblInternetStatus = new Label
            {
                AutoSize = true,
                Font = new Font(Font, FontStyle.Bold)
            };

            lblStatus = new Label
            {
                AutoSize = true,
                Font = new Font(Font, FontStyle.Bold),
                Text = "Please Wait",
                Visible = false
            };

            progressBar = new ProgressBar
            {
                Style = ProgressBarStyle.Continuous,
                Minimum = 0,
                Maximum = 100,
                Visible = false
            };

            pnlDomain = new Panel
            {
                AutoScroll = false
            };

            pnlDomainControls = new Panel
            {
                AutoScroll = false
            };

            lblEnterDomain = new Label
            {
                Text = "Enter the Domain : ",
                AutoSize = true,
                Font = new Font(Font, FontStyle.Bold),
            };

            txtEnterDomain = new TextBox
            {
                AutoSize = true,
                Height = 30
            };

            btnGo = new Button
            {
                Text = "Go",
                Font = new Font(Font, FontStyle.Bold),
                Enabled = false,
                ForeColor = Color.White,
                BackColor = ColorTranslator.FromHtml("#CF3535"),
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };

            lblEmailsMatched = new Label
            {
                AutoSize = true,
                Font = new Font(Font, FontStyle.Bold)
            };

            dgvResults = new DataGridView
            {
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToOrderColumns = false,
                AllowUserToResizeRows = false,
                BackgroundColor = Color.White,
                ScrollBars = ScrollBars.Vertical,
                ShowEditingIcon = false,
                RowHeadersVisible = false,
                ShowCellErrors = false,
                ShowRowErrors = false,
                ColumnHeadersHeight = 30,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                ColumnHeadersDefaultCellStyle = new DataGridViewCellStyle
                {
                    Alignment = DataGridViewContentAlignment.MiddleLeft,
                    BackColor = Color.LightGray,
                    Font = new Font("Roboto Black", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0))),
                    ForeColor = Color.Black,
                    SelectionBackColor = Color.LightGray,
                    SelectionForeColor = Color.Black,
                    WrapMode = DataGridViewTriState.True
                },
                RowsDefaultCellStyle = new DataGridViewCellStyle
                {
                    BackColor = Color.White,
                    Font = new Font("Roboto Light", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0))),
                    ForeColor = Color.Black,
                    SelectionBackColor = ColorTranslator.FromHtml("#CF3535")
                },
                MultiSelect = false,
                EnableHeadersVisualStyles = false,
                BorderStyle = BorderStyle.None
            };
            dgvResults.RowTemplate.Height = 30;

            btnExport = new Button
            {
                Text = "Export to CSV...",
                Font = new Font(Font, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = ColorTranslator.FromHtml("#CF3535"),
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand,
                Visible = false
            };

            //Read the configuration values.
            using (XmlReader reader = XmlReader.Create("DomainStatistics.config"))
            {
                // ReadToFollowing reads forward only, so the elements must come in this order in
                // the file. If an element is missing, its field keeps its default.
                if (reader.ReadToFollowing("accessKey"))
                {
                    accessKey = reader.ReadElementContentAsString();
                    // The same variable is passed as both input and ref output, so the value read
                    // from the file is replaced by the result of the call.
                    SymmIOS.Decrypt(accessKey, Constants.IOSEXCHANGE, ref accessKey);
                }

                if (reader.ReadToFollowing("secretAccessKey"))
                {
                    secretAccessKey = reader.ReadElementContentAsString();
                    SymmIOS.Decrypt(secretAccessKey, Constants.IOSEXCHANGE, ref secretAccessKey);
                }

                if (reader.ReadToFollowing("connectionCheckAddress"))
                {
                    connectionCheckAddress = reader.ReadElementContentAsString();
                }
                
                reader.Close();
            }
        }

        private void frmDomainStatistics_Load(object sender, EventArgs e)
        {
            // Every measurement below comes from the client size at load time. The Resize handler
            // only re-centres pnlMain and never recomputes the child layout.
            int formWidth = ClientRectangle.Width;
            int formHeight = ClientRectangle.Height;
            Padding controlPadding = new Padding(0);
            
            //pnlMain
            pnlMain.Width = formWidth - 50;
            pnlMain.Height = formHeight - 200;
            pnlMain.Padding = controlPadding;
            pnlMain.Margin = controlPadding;
            pnlMain.Location = new Point((formWidth - pnlMain.Width) / 2, (formHeight - pnlMain.Height) / 2);

            //lblStatus and progressBar
            lblStatus.Location = new Point((pnlMain.Width - lblStatus.Width) / 2, 25);
            // Leaves 265 pixels of the panel width for the percentage label beside the bar.
            progressBar.Size = new Size(pnlMain.Width - 265, 30);
            lblProgressPercent = new Label
            {
                AutoSize = true,
                Font = new Font(Font, FontStyle.Bold)
            };

            //pnlDomain
            pnlDomain.Width = pnlMain.Width - 200;
            pnlDomain.Height = 50;
            pnlDomain.Padding = controlPadding;
            pnlDomain.Margin = controlPadding;
            // lblInternetStatus has no text yet at this point, so its Bottom is still the default.
            // The label is moved below the text box at the end of this method.
            pnlDomain.Location = new Point((pnlMain.Width - pnlDomain.Width) / 2, lblInternetStatus.Bottom + 25);

            //pnlDomainControls
            lblEnterDomain.Location = new Point(0, (pnlDomain.Height - lblEnterDomain.Height) / 2);

            // Sixty percent of the domain panel. For a 950-pixel panel this gives a 570-pixel text
            // box.
            txtEnterDomain.Width = Convert.ToInt16(pnlDomain.Width * 0.6);
            txtEnterDomain.Location = new Point(lblEnterDomain.Right + 55, (pnlDomain.Height - lblEnterDomain.Height) / 2);

            btnGo.Width = 50;
            btnGo.Height = 28;
            btnGo.Location = new Point(txtEnterDomain.Right + 23, txtEnterDomain.Top - 2);

            pnlDomainControls.Width = lblEnterDomain.Width + txtEnterDomain.Width + btnGo.Width + 75;
            pnlDomainControls.Height = 60;
            pnlDomainControls.Location = new Point((pnlDomain.Width - pnlDomainControls.Width) / 2, (pnlDomain.Height - pnlDomainControls.Height) / 2);

            //lblEmailsMatched and dgvResults
            lblEmailsMatched.Location = new Point((pnlMain.Width - lblEmailsMatched.Width) / 2, pnlDomain.Bottom + 30);
            dgvResults.Size = new Size(pnlDomain.Width, 390);
            dgvResults.Location = new Point((pnlMain.Width - dgvResults.Width) / 2, lblEmailsMatched.Bottom + 10);

            //lblProgressPercent and progressBar
            lblProgressPercent.Location = new Point(dgvResults.Left, 15);
            // The bar starts 40 pixels left of the percent label's right edge. The label is still
            // empty here, so its width is the AutoSize width for no text.
            progressBar.Location = new Point(lblProgressPercent.Right - 40, 10);            
            
            //btnExport
            btnExport.Size = new Size(140, 28);
            btnExport.Location = new Point(dgvResults.Right - btnExport.Width, dgvResults.Bottom + 15);

            //Add the controls.
            Controls.Add(pnlMain);
                pnlMain.Controls.Add(lblStatus);
                pnlMain.Controls.Add(progressBar);
                pnlMain.Controls.Add(lblInternetStatus);

                pnlMain.Controls.Add(pnlDomain);
                    pnlDomainControls.Controls.Add(lblEnterDomain);
                    pnlDomainControls.Controls.Add(txtEnterDomain);
                    pnlDomainControls.Controls.Add(btnGo);
                    pnlDomain.Controls.Add(pnlDomainControls);

                pnlMain.Controls.Add(lblEmailsMatched);
                pnlMain.Controls.Add(dgvResults);
                pnlMain.Controls.Add(lblProgressPercent);
                pnlMain.Controls.Add(btnExport);

            //Subscribe the events.
            MinimumSize = new Size(pnlDomain.Width + 100, pnlMain.Height + 100);
            // AcceptButton lets Enter trigger FetchData. A disabled Go button does not fire, so an
            // empty domain is not submitted.
            AcceptButton = btnGo;
            btnGo.Click += FetchData;
            txtEnterDomain.TextChanged += DomainTextChanged;
            btnExport.Click += ExportToCSV;

            if (CheckForInternetConnection())
            {
                lblInternetStatus.ForeColor = Color.Green;
                lblInternetStatus.Text = "Connected to Internet";
            }
            else
            {
                lblInternetStatus.ForeColor = Color.Red;
                lblInternetStatus.Text = "Not Connected to Internet";
            }

            // This runs after the status text is set, so the AutoSize width is final and the
            // centring is correct.
            lblInternetStatus.Top = txtEnterDomain.Bottom + 60;
            lblInternetStatus.Left = (pnlMain.Width - lblInternetStatus.Width) / 2;
        }

        private void frmDomainStatistics_Resize(object sender, EventArgs e)
        {
            // Only the outer panel is re-centred. Because it has a fixed size, its children keep
            // their positions relative to it. Auto-scaling in InitializeComponent raises Resize
            // before pnlMain exists.
            if (pnlMain == null)
            {
                return;
            }

            pnlMain.Location = new Point((ClientRectangle.Width - pnlMain.Width) / 2, (ClientRectangle.Height - pnlMain.Height) / 2);
        }        

        private void DomainTextChanged(object sender, EventArgs e)
        {
            int domainLength = txtEnterDomain.Text.Length;

            if (domainLength == 0)
            {
                btnGo.Enabled = false;
                return;
            }

            btnGo.Enabled = true;
        }

        /// <summary>
        /// Every step runs on the UI thread. Update() forces repaints between the blocking S3 calls
        /// so the status text shows.
        /// </summary>
        private void FetchData(object sender, EventArgs e)
        {
            lblProgressPercent.Text = "";
            
            if(!CheckForInternetConnection())
            {
                MessageBox.Show("No internet connection found!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            PrepareDatagrid();
            lblEmailsMatched.Text = "";
            // Paints the cleared grid and label before the long S3 listing begins.
            Update();

            try
            {
                ConnectToAmazonAndFetchData();
            }
            catch (AmazonServiceException)
            {
                // Network failures reach here too, wrapped by the SDK.
                lblStatus.Visible = false;
                btnGo.UseWaitCursor = false;
                btnGo.Cursor = Cursors.Default;
                MessageBox.Show("Unable to fetch data. Please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private bool CheckForInternetConnection()
        {
            try
            {
                // Any non-WebException from this request escapes to the caller. The timer calls
                // this every second, so each tick blocks the UI for the whole request.
                using (WebClient client = new WebClient())
                {
                    // A null proxy skips proxy auto-detection, which would otherwise add a delay
                    // to every check.
                    client.Proxy = null;
                    // Opening the stream is enough to prove the host is reachable; the body is
                    // never read.
                    using (client.OpenRead(connectionCheckAddress))
                    {
                        return true;
                    }
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        private void timerMain_Tick(object sender, EventArgs e)
        {
            if (CheckForInternetConnection())
            {
                lblInternetStatus.ForeColor = Color.Green;
                lblInternetStatus.Text = "Connected to Internet";
            }
            else
            {
                lblInternetStatus.ForeColor = Color.Red;
                lblInternetStatus.Text = "Not Connected to Internet";
            }

            lblInternetStatus.Left = (pnlMain.Width - lblInternetStatus.Width) / 2;
        }

        /// <summary>
        /// Matches top-level folder names in the bucket against the domain, then counts each
        /// match's files under "Emails" (top level only) and "MyFolder" (recursive).
        /// </summary>
        private void ConnectToAmazonAndFetchData()
        {
            progressBar.Visible = false;
            lblStatus.Visible = true;
            btnGo.UseWaitCursor = true;
            btnGo.Cursor = Cursors.Hand;
            lblStatus.Location = new Point((pnlMain.Width - lblStatus.Width) / 2, 25);
            Update();

            // The client is created once and reused on later searches, so any change to the keys
            // only takes effect after a restart.
            if (client == null)
            {
                client = new AmazonS3Client(accessKey, secretAccessKey, RegionEndpoint.EUWest1);
            }

            S3Bucket myBucket = client.ListBuckets().Buckets
                .Where(m => m.BucketName.Equals("quatefeneu", StringComparison.InvariantCultureIgnoreCase))
                .FirstOrDefault();

            if (myBucket != null)
            {
                Console.WriteLine(client.GetBucketLocation(myBucket.BucketName).Location);

                string domain = GetDomain(txtEnterDomain.Text);
                S3DirectoryInfo s3DirectoryInfo = new S3DirectoryInfo(client, myBucket.BucketName);
                // The domain is escaped, so its dots match only dots. The \b stops "@abc.co" from
                // matching inside "@abc.com" but still lets it match "@abc.co.uk".
                string regexPattern = Regex.Escape(domain) + @"\b";

                List<string> emails = s3DirectoryInfo.GetDirectories("*", SearchOption.TopDirectoryOnly)
                .Where(x => Regex.IsMatch(x.Name, regexPattern))
                .Select(x => x.Name).ToList();

                // Zero matches goes to the else branch, so the percentage division below never
                // divides by zero.
                int emailCount = emails.Count();

                if (emailCount >= 1)
                {
                    lblStatus.Visible = false;
                    progressBar.Value = 0;
                    progressBar.Visible = true;
                    btnGo.UseWaitCursor = false;
                    btnGo.Cursor = Cursors.Default;
                    Update();

                    lblEmailsMatched.Text = "Number of Emails Matched with '" + domain + "' : " + emails.Count().ToString();
                    lblEmailsMatched.Location = new Point((pnlMain.Width - lblEmailsMatched.Width) / 2, pnlDomain.Bottom + 30);

                    double rowNumber = 1;

                    foreach (string item in emails)
                    {
                        // The backslash separator builds "user\Emails". S3DirectoryInfo treats
                        // this as a folder path inside the key.
                        IEnumerable<S3FileInfo> emailsFiles = new S3DirectoryInfo(client, myBucket.BucketName, item + "\\" + "Emails").GetFiles("*", SearchOption.TopDirectoryOnly);
                        IEnumerable<S3FileInfo> myFolderFiles = new S3DirectoryInfo(client, myBucket.BucketName, item + "\\" + "MyFolder").GetFiles("*", SearchOption.AllDirectories);

                        // Both file lists are enumerated here by Count(). Each call lists objects
                        // from S3 again for that user.
                        dgvResults.Rows.Add(new object[] { Convert.ToInt16(rowNumber).ToString(), item, emailsFiles.Count(), myFolderFiles.Count() });
                        // rowNumber counts from 1, so the last item gives exactly 100. For example,
                        // 3 of 8 gives 37.5, which Convert rounds to 38.
                        int percent = Convert.ToInt16((rowNumber / emailCount) * 100);
                        progressBar.Value = percent;
                        lblProgressPercent.Text = percent.ToString() + "%";
                        Update();

                        rowNumber++;
                    }
                }
                else
                {
                    lblStatus.Visible = false;
                    btnGo.UseWaitCursor = false;
                    btnGo.Cursor = Cursors.Default;
                    lblEmailsMatched.Text = "Number of Emails Matched with '" + domain + "' : 0" ;
                    lblEmailsMatched.Location = new Point((pnlMain.Width - lblEmailsMatched.Width) / 2, pnlDomain.Bottom + 30);
                    MessageBox.Show("No Emails matched with '" + domain + "'", "Domain Statistics", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }
        }

        private string GetDomain(string domain)
        {
            if (!string.IsNullOrEmpty(domain))
            {
                domain = domain.ToLower();
            }

            // For null input, IsNullOrEmpty skips the lowercasing and Contains throws. The text
            // box never supplies null.
            if (domain.Contains('@'))
            {
                return domain;
            }

            return "@" + domain;
        }

        private void PrepareDatagrid()
        {
            // Rows are cleared on every search, but columns are created only the first time. Their
            // widths therefore stay fixed to the grid width at that moment.
            dgvResults.Rows.Clear();
            dgvResults.BorderStyle = BorderStyle.Fixed3D;

            if (dgvResults.Columns.Count == 0)
            {
                var dgvColSr = new DataGridViewTextBoxColumn()
                {
                    ReadOnly = true,
                    Name = "dgvColSr",
                    HeaderText = "No",
                    Width = Convert.ToInt16(0.05 * dgvResults.Width)
                };
                dgvColSr.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                dgvColSr.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

                var dgvColEmailName = new DataGridViewTextBoxColumn()
                {
                    ReadOnly = true,
                    Name = "dgvColEmailName",
                    HeaderText = "Email Address",
                    Width = Convert.ToInt16(0.55 * dgvResults.Width)
                };

                var dgvColEmailCount = new DataGridViewTextBoxColumn()
                {
                    ReadOnly = true,
                    Name = "dgvColEmailCount",
                    HeaderText = "No. of Emails Sent",
                    Width = Convert.ToInt16(0.2 * dgvResults.Width)
                };
                dgvColEmailCount.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                dgvColEmailCount.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

                var dgvColFileCount = new DataGridViewTextBoxColumn()
                {
                    ReadOnly = true,
                    Name = "dgvColFileCount",
                    HeaderText = "No. of Files",
                    Width = Convert.ToInt16(0.2 * dgvResults.Width)
                };
                dgvColFileCount.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                dgvColFileCount.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

                dgvResults.Columns.AddRange(dgvColSr, dgvColEmailName, dgvColEmailCount, dgvColFileCount);
            }

            btnExport.Visible = true;
        }

        private void frmDomainStatistics_FormClosing(object sender, FormClosingEventArgs e)
        {
            DialogResult result = MessageBox.Show(this, "Are you sure you want to exit?", "Exit", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            // Cancelling unless the user picks Yes keeps the form open. The default button is No.
            e.Cancel = result == DialogResult.No;
        }

        private void ExportToCSV(object sender, EventArgs e)
        {
            try
            {
                using (var dialog = new CommonSaveFileDialog())
                {
                    dialog.Filters.Add(new CommonFileDialogFilter("CSV files", "*.csv"));
                    dialog.EnsurePathExists = true;
                    dialog.EnsureValidNames = true;
                    dialog.Title = "Save As";
                    dialog.RestoreDirectory = false;

                    if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                    {
                        string fileName = dialog.FileName;

                        if (!fileName.EndsWith(".csv"))
                        {
                            fileName = fileName + ".csv";
                        }

                        var lines = new List<string>
                        {
                            CultureInfo.CurrentCulture.TextInfo.ListSeparator + lblEmailsMatched.Text + CultureInfo.CurrentCulture.TextInfo.ListSeparator
                        };

                        IEnumerable<DataGridViewColumn> columns = dgvResults.Columns.Cast<DataGridViewColumn>();
                        // Values are wrapped in quotes, but quotes inside them are not doubled.
                        // The separator follows the current culture, so the output works with
                        // Excel on the same locale.
                        lines.Add(string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator, columns.Select(column => "\"" + column.HeaderText + "\"").ToArray()));

                        foreach (DataGridViewRow row in dgvResults.Rows)
                        {
                            IEnumerable<DataGridViewCell> cells = row.Cells.Cast<DataGridViewCell>();
                            lines.Add(string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator, cells.Select(cell => "\"" + cell.Value + "\"").ToArray()));
                        }

                        // The UTF-8 encoding writes a byte-order mark. Any failure, including a
                        // locked file, is caught below and reported only as a generic error.
                        File.WriteAllLines(fileName, lines.ToArray(), Encoding.UTF8);
                        MessageBox.Show("Saved file successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch
            {
                MessageBox.Show("Unable to save file. Please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
