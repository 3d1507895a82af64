namespace Asgard3.UserControls {
    #region usings

    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    using Asgard3.Classes;
    using Asgard3.Core.Plugin;
    using Asgard3.Data.Chat;

    #endregion

    /// <summary>
    ///     UserControl container for the Rich Text Box.
    /// </summary>
    public partial class RTBControl : UserControl {
        /// <summary>
        ///     If SetData is being used, process line function is slow.
        /// </summary>
        private bool _disableLineProcess;

        private Stream _stream;

        private object LockThis { get; set; }

        /// <summary>
        ///     Determines if a RTB is clicked.
        ///     If it is clicked, the highlighted text will by clipboard'ed.
        /// </summary>
        private bool RTBClicked { get; set; }

        private int _LineLimit { get; set; }

        /// <summary>
        /// number of lines of output the user wants to see in a RTB
        /// </summary>
        public int LineLimit {
            get {
                return this._LineLimit;
            }
            set {
                this._LineLimit = value;
                // Pruning runs at once, so lowering the limit trims text already shown.
                this.LineProcess();
            }
        }

        /// <summary>
        ///     Prunes output off the RTB once the line limit is reached
        /// </summary>
        private void LineProcess() {
            // The RichTextBox may only be touched on its UI thread. Invoke blocks the calling
            // thread until the pruning has run there.
            if(rtbMain.InvokeRequired) {
                rtbMain.Invoke(new MethodInvoker(LineProcess));
                return;
            }

            // Worked example: with LineLimit 500 and 503 lines, target is 2. With exactly 501
            // lines, target is 0 and nothing is removed. Lines counts the empty line after a final
            // newline.
            if(rtbMain.Lines.Length > LineLimit) {
                int target = rtbMain.Lines.Length - this.LineLimit - 1;

                if(target <= 0) {
                    return;
                }

                int curAdd = 1;

                for(int i = 0; i < target; i++) {
                    curAdd += rtbMain.Lines[i].Length + 1;
                }

                rtbMain.SelectionStart = 0;
                rtbMain.SelectionLength = curAdd;
                rtbMain.SelectionColor = Color.White;
                rtbMain.SelectedText = rtbMain.SelectedText.Substring(curAdd - 1);
            }
        }

        /// <summary>
        ///     Time Stamp format.
        /// </summary>
        public string TimeStampFormat = "{0} - ";

        public RTBControl() {
            this.InitializeComponent();
            this.RTBClicked = false;
            // The default limit is 500. This runs LineProcess on an empty box, which does nothing.
            // It does not need LockThis, which is only created on the next line.
            this.LineLimit = 500;
            this.LockThis = new object();
        }

        /// <summary>
        ///     Gets or sets a single RTB object in the UserControl
        /// </summary>
        public RichTextBox RTB {
            get {
                return this.rtbMain;
            }

            set {
                // The swap happens under the same lock the add methods and MouseUp hold, so they
                // never see the box change halfway through their work.
                lock(this.LockThis) {
                    this.rtbMain = value;
                }
            }
        }

        public void Add(string text) {
        }

        /// <summary>
        /// Loads rich text from a stream into the RTB
        /// </summary>
        /// <param name="stream">Stream holding the rich text</param>
        public void UseStream(Stream stream) {
            // An empty stream returns before marshalling to the UI thread, and the box keeps its
            // current content.
            if(stream.Length == 0) {
                return;
            }

            if(this.InvokeRequired) {
                this.Invoke((MethodInvoker)(() => this.UseStream(stream)));
                return;
            }

            this._stream = stream;

            // Position is reset under the stream's own monitor, so the whole stream is loaded even
            // if it was just written or read.
            lock(stream) {
                stream.Position = 0;
                this.RTB.LoadFile(stream, RichTextBoxStreamType.RichText);
            }
        }

        /// <summary>
        /// Fetches the data of a chat document while line pruning is disabled
        /// </summary>
        /// <param name="chatDocument">Chat document to read</param>
        public void UseData(ChatDocument chatDocument) {
            if(chatDocument == null) {
                return;
            }

            // While the flag is set, rtbAddTs and rtbADDNoTS skip LineProcess, so GetData can fill
            // the box without pruning on every line.
            this._disableLineProcess = true;
            chatDocument.GetData();
            this._disableLineProcess = false;
        }

        /// <summary>
        /// Replaces the RTB content and scrolls to the end
        /// </summary>
        /// <param name="rtf">Rich text to show</param>
        public void SetRtf(string rtf) {
            if(rtbMain.InvokeRequired) {
                rtbMain.Invoke((MethodInvoker)(() => this.SetRtf(rtf)));
                return;
            }

            rtbMain.Rtf = rtf;
            // Moving the caret to the end before ScrollToCaret keeps the newest text in view.
            rtbMain.SelectionStart = rtbMain.TextLength;
            rtbMain.ScrollToCaret();
        }

        /// <summary>
        ///     Adds a timestamped line to the rich text box.
        /// </summary>
        /// <param name="dateTime">Prefix for a timestamp</param>
        /// <param name="args">Value(s) to be added that will be timestamped at the begininng of the string</param>
        public void rtbAddTs(DateTime dateTime, params object[] args) {
            try {
                if(rtbMain.InvokeRequired) {
                    rtbMain.Invoke((MethodInvoker)(() => this.rtbAddTs(dateTime, args)));
                } else {
                    lock(this.LockThis) {
                        if(!this._disableLineProcess) {
                            this.LineProcess();
                        }

                        // {0} receives the long time string, for example "14:05:09 - " with the
                        // default format.
                        var ts = string.Format(this.TimeStampFormat, dateTime.ToLongTimeString());
                        rtbMain.SelectionStart = rtbMain.TextLength;
                        rtbMain.SelectedText = ts;
                        // SelectedText leaves the caret after the inserted text. This steps back
                        // over the timestamp to select and colour it.
                        rtbMain.SelectionStart = rtbMain.TextLength - ts.Length;
                        rtbMain.SelectionLength = ts.Length;
                        rtbMain.SelectionColor = Color.White;

                        // The args come in (Color, string) pairs. Only the last pair gets a
                        // newline. With empty args only the timestamp is written and no line break
                        // is added. An odd count or a wrong type throws, and the catch below
                        // swallows it.
                        for(int i = 0; i <= args.Length - 1; i += 2) {
                            rtbMain.SelectionStart = rtbMain.TextLength;

                            if(i + 2 == args.Length) {
                                rtbMain.SelectedText = (string)args[i + 1] + Environment.NewLine;
                                // The RichTextBox stores a newline as a single '\n', so the
                                // appended Environment.NewLine adds one character. That is why the
                                // offset is -1 and the length is +1.
                                rtbMain.SelectionStart = rtbMain.TextLength - ((string)args[i + 1]).Length - 1;
                                rtbMain.SelectionLength = ((string)args[i + 1]).Length + 1;
                                rtbMain.SelectionColor = (Color)args[i];
                            } else {
                                rtbMain.SelectedText = (string)args[i + 1];
                                rtbMain.SelectionStart = rtbMain.TextLength - ((string)args[i + 1]).Length;
                                rtbMain.SelectionLength = ((string)args[i + 1]).Length;
                                rtbMain.SelectionColor = (Color)args[i];
                            }
                        }

                        // LineLimit + 1 lines means LineLimit visible lines plus the empty one
                        // after the last newline. One extra line is dropped here because this
                        // entry was added after LineProcess ran.
                        if(rtbMain.Lines.Length > this.LineLimit + 1) {
                            int curAdd = rtbMain.Lines[0].Length + 2;
                            rtbMain.SelectionStart = 0;
                            rtbMain.SelectionLength = curAdd;
                            rtbMain.SelectionColor = Color.White;
                            rtbMain.SelectedText = rtbMain.SelectedText.Substring(curAdd - 1);
                        }

                        rtbMain.SelectionStart = rtbMain.TextLength;
                        rtbMain.ScrollToCaret();
                    }
                }
            } catch {
                ;
            }
        }

        /// <summary>
        ///     Adds a timestamped line to the rich text box.
        /// </summary>
        /// <param name="args">Value(s) to be added that will be timestamped at the begininng of the string</param>
        public void rtbADD(params object[] args) {
            try {
                if(rtbMain.InvokeRequired) {
                    // DateTime.Now is read inside the lambda, so the timestamp is the time the UI
                    // thread runs it, not the time of the call.
                    rtbMain.Invoke((MethodInvoker)(() => this.rtbAddTs(DateTime.Now, args)));
                } else {
                    this.rtbAddTs(DateTime.Now, args);
                }
            } catch {
                ;
            }
        }

        /// <summary>
        ///     Adds a line to the rich text box.
        /// </summary>
        /// <param name="args">Value(s) to be added. Will not be timestamped.</param>
        public void rtbADDNoTS(params object[] args) {
            try {
                if(rtbMain.InvokeRequired) {
                    rtbMain.Invoke((MethodInvoker)(() => this.rtbADDNoTS(args)));
                } else {
                    lock(this.LockThis) {
                        if(!this._disableLineProcess) {
                            this.LineProcess();
                        }

                        for(int i = 0; i <= args.Length - 1; i += 2) {
                            rtbMain.SelectionStart = rtbMain.TextLength;
                            // Here the colour is set before inserting, so the new text takes the
                            // selection colour. rtbAddTs instead colours the text after inserting
                            // it.
                            rtbMain.SelectionColor = (Color)args[i];

                            if(i + 2 == args.Length) {
                                rtbMain.SelectedText = (string)args[i + 1] + Environment.NewLine;
                            } else {
                                rtbMain.SelectedText = (string)args[i + 1];
                            }
                        }

                        if(rtbMain.Lines.Length > this.LineLimit + 1) {
                            int curAdd = rtbMain.Text.IndexOf('\n') + 2;
                            rtbMain.SelectionStart = 0;
                            rtbMain.SelectionLength = curAdd;
                            rtbMain.SelectionColor = Color.White;
                            rtbMain.SelectedText = rtbMain.SelectedText.Substring(curAdd - 1);
                        }

                        rtbMain.SelectionStart = rtbMain.TextLength;
                        rtbMain.ScrollToCaret();
                    }
                }
            } catch {
                ;
            }
        }

        /// <summary>
        ///     Setup a RTB when loading the Usercontroller.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void UcRichTextBoxLoad(object sender, EventArgs e) {
            PluginFunctions.SetDoubleBuffered(rtbMain);
            rtbMain.LinkClicked += rtbMain_LinkClicked;
            rtbMain.MouseUp += RTBMainMouseUp;
            rtbMain.MouseDown += RTBMainMouseDown;
        }

        /// <summary>
        ///     The rtb main mouse down.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void RTBMainMouseDown(object sender, MouseEventArgs e) {
            this.RTBClicked = true;
        }

        /// <summary>
        ///     The main rtb mouse up.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void RTBMainMouseUp(object sender, MouseEventArgs e) {
            try {
                lock(this.LockThis) {
                    // Text is copied only for a selection longer than one character after a press
                    // inside the box. The flag is cleared only when a copy happens.
                    if(this.RTBClicked && rtbMain.SelectedText.Length > 1) {
                        Clipboard.Clear();
                        Clipboard.SetText(rtbMain.SelectedText);
                        this.RTBClicked = false;
                    }
                }
            } catch {
                // The clipboard can be held by another process, and the resulting exception is
                // ignored here.
                ;
            }
        }

        /// <summary>
        ///     Opens any link clicked on the RTB.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void rtbMain_LinkClicked(object sender, LinkClickedEventArgs e) {
            BotCore.OpenWebsite(e.LinkText);
        }

        /// <summary>
        ///     Doesn't do anything.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void RTBMainTextChanged(object sender, EventArgs e) {
        }
    }
}
