/*
 * Runs a wizard window that opens on an intro screen and then moves through wizard pages. The
 * intro has a picture slideshow that advances on a timer, plus buttons that lead to the login or
 * register page. Pages are kept in a list whose slot 0 is a placeholder for the intro. Back, Next
 * and the two finish-with-help buttons build a change request, let the current page adjust or
 * cancel it through its OnWizard callbacks, and then ProcessPageChanging switches pages through
 * SetActivePage. Pages choose their buttons through SetWizardButtons, and the Closing handler
 * reads loginSucceed to decide whether the completion page may close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using SyvoNor.Utils;
using App.Resources;

namespace SolsaTec.GUI.UI
{
    public class WizardSheet : Form
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WizardSheet));

        /// <summary>
        /// Index of the intro screen; GetPageIndex returns it for the name "pageCompanion", and
        /// Back returns to it when a page's BackPageName is that name.
        /// </summary>
        private const int DefaultMode = 0;
        /// <summary>
        /// Tick period of the Windows Forms timer in milliseconds, so the slideshow changes picture
        /// every three seconds until the user steps it by hand.
        /// </summary>
        private const int SlideShowInterval = 3000;

        /// <summary>
        /// Because this delegate is declared inside the class, Action here means this parameterless
        /// delegate and not System.Action.
        /// </summary>
        public delegate void Action();

        /// <summary>
        /// Raised by btnFinish_Click just before the dialog result is set to OK and the form
        /// closes.
        /// </summary>
        protected event Action Finish;

        /// <summary>
        /// Slot 0 is the placeholder added in the constructor and is never shown in pnlPage; real
        /// pages follow it and are found by their Name.
        /// </summary>
        private List<WizardPage> pages;
        /// <summary>
        /// Null while the intro is shown; otherwise the page whose OnSetActive last accepted
        /// activation.
        /// </summary>
        private WizardPage activePage;
        /// <summary>
        /// Kept in step with activePage, and left unchanged when a page vetoes activation; IsFinish
        /// compares it against the completion page's index.
        /// </summary>
        private int curPageIdx;
        private WizardPage helpPage;
        /// <summary>
        /// Set only when a finish-with-help or finish-without-help request is not cancelled;
        /// WizardSheet_Closing reads it.
        /// </summary>
        private bool loginSucceed;
        /// <summary>
        /// Created in the constructor but started only in WizardSheet_Load; any manual picture
        /// change stops it.
        /// </summary>
        private Timer timer;

        #region Control components
        private System.ComponentModel.IContainer components;
        private Panel controlPanel;
        private Button btnBack;
        private Button btnNext;
        private Button btnFinish;
        private EtchedLine etchedLine1;
        private Panel pnlPage;
        private Button btnFinishAndReadHelp;
        private Button btnFinishWithoutHelp;
        private Panel pnlIntro;
        private SlideShow slideShow1;
        private PicButton btnSignUp;
        private PicButton btnSignIn;
        private PicButton btnPrevPic;
        private PicButton btnNextPic;
        #endregion
        #region Private controls
        private Label txtCreateEnterprise;
        private Label txtEnterpriseLogin;
        #endregion

        #region Interface

        /// <summary>
        /// Loads four customised images into the slideshow in display order. The previous-picture
        /// button is hidden here, before UpdatePicBtnsVisibility first runs. The timer is wired up
        /// but not started.
        /// </summary>
        public WizardSheet()
        {
            InitializeComponent();

            pages = new List<WizardPage> { new WizardPage() };

            slideShow1.AddImage(CustomizationManager.Instance.GetImage("IMGViewerIntroduction0"));
            slideShow1.AddImage(CustomizationManager.Instance.GetImage("IMGViewerIntroduction1"));
            slideShow1.AddImage(CustomizationManager.Instance.GetImage("IMGViewerIntroduction2"));
            slideShow1.AddImage(CustomizationManager.Instance.GetImage("IMGViewerDownload"));

            btnPrevPic.Hide();

            timer = new Timer { Interval = SlideShowInterval };
            timer.Tick += timer_Tick;
            Closing += WizardSheet_Closing;
        }

        /// <summary>
        /// Steps to the next picture and wraps to the first after the last, so the slideshow loops
        /// for as long as the timer runs.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            if (slideShow1.CanNext)
            {
                slideShow1.NextPic();
            }
            else
            {
                slideShow1.GoTo(0);
            }

            UpdatePicBtnsVisibility();
        }

        private void WizardSheet_Load(object sender, EventArgs e)
        {
            #region MyRegion

            // In the designer, no page switching or timer start is done.
            if (BasicUtils.IsDesignMode())
            {
                return;
            }

            // The intro is shown and the slideshow timer started only when the build is not
            // production and the active page is not a GuidePage1; otherwise the form opens without
            // calling SetActivePage.
            if (!Program.IsProduction &&
                pages.Count > 0 && !(activePage is GuidePage1))
            {
                SetActivePage(0);
                timer.Start();
            }

            #endregion
        }

        /// <summary>
        /// True on the completion page or any page after it in the list; if no page is named
        /// "pageComplete", GetPageIndex throws.
        /// </summary>
        public bool IsFinish()
        {
            return curPageIdx >= GetPageIndex("pageComplete");
        }

        /// <summary>
        /// Draws one indicator per slideshow image, spaced three indicator widths apart and centred
        /// horizontally, 3.5 indicator heights above the bottom edge. With 4 images, 10-pixel
        /// indicators and a 500-pixel slideshow, the row spans 10*(3*3+1)=100 pixels and starts at
        /// x=200, with dots at 200, 230, 260 and 290; the current image uses the selected bitmap.
        /// </summary>
        private void OnPaintIndicator(object sender, PaintEventArgs e)
        {
            Image img = LocalizedResources.indication;
            int width = img.Width;
            int height = img.Height;
            int startX = (slideShow1.Size.Width - width * ((slideShow1.ImageNum - 1) * 3 + 1)) / 2;
            int startY = (int)(slideShow1.Size.Height - height * 3.5);

            Graphics g = e.Graphics;
            for (int i = 0; i < slideShow1.ImageNum; ++i)
            {
                Image curImage = ((i == slideShow1.CurPos) ? LocalizedResources.indication_selected : LocalizedResources.indication);
                g.DrawImage(curImage, startX + i * 3 * width, startY, width, height);
            }
        }

        /// <summary>
        /// Hit-tests the indicator row with the same geometry as OnPaintIndicator. The left click's
        /// offset is divided by the indicator width, and only slot numbers divisible by 3 are dots.
        /// Using the example above, x=235 gives slot 3, which jumps to image 1; x=215 gives slot 1,
        /// which falls in a gap and is ignored. A jump stops the timer.
        /// </summary>
        private void OnClickIndicatorArea(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            int imgWidth = LocalizedResources.indication.Width;
            int imgHeight = LocalizedResources.indication.Height;
            int startX = (slideShow1.Size.Width - LocalizedResources.indication.Width * ((slideShow1.ImageNum - 1) * 3 + 1)) / 2;
            int startY = (int)(slideShow1.Size.Height - LocalizedResources.indication.Height * 3.5);
            if (e.Y < startY || e.Y >= startY + imgHeight)
                return;
            if (e.X < startX || e.X >= startX + imgWidth * ((slideShow1.ImageNum - 1) * 3 + 1))
                return;

            int imgIdx = (e.X - startX) / imgWidth;
            if (imgIdx % 3 == 0)
            {
                slideShow1.GoTo(imgIdx / 3);
                UpdatePicBtnsVisibility();
                timer.Stop();
            }
        }
        #endregion

        /// <summary>
        /// "pageCompanion" is mapped straight to the intro slot without searching. Any other name
        /// is a linear search, so the first page with that Name wins if names repeat. A null name
        /// throws ArgumentNullException and an unknown name throws ArgumentException.
        /// </summary>
        public int GetPageIndex(String name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("Can't find a page whose name is null");
            }

            if (name.Equals("pageCompanion"))
            {
                return DefaultMode;
            }

            for (int i = 0; i < pages.Count; i++)
            {
                if (name.Equals(pages[i].Name))
                {
                    return i;
                }
            }

            throw new ArgumentException("There's no page named: " + name);
        }

        public void SetActivePage(String newName)
        {
            SetActivePage(GetPageIndex(newName));
        }

        /// <summary>
        /// Throws for an index outside the list. Index 0 shows the intro and sets the intro title,
        /// then returns early without asking any page and without touching page visibility. Any
        /// other index switches panels first, adds the page to pnlPage the first time it is shown,
        /// and lets the page veto through OnSetActive. On a veto from a non-intro page, the
        /// previous page stays active and curPageIdx is unchanged.
        /// </summary>
        public void SetActivePage(int index)
        {
            if (index < 0 || index >= pages.Count)
            {
                throw new ArgumentOutOfRangeException("Page idx is invalidate: " + index);
            }

            if (index == 0)
            {
                activePage = null;
                curPageIdx = index;

                pnlIntro.Show();
                pnlPage.Hide();
                controlPanel.Hide();

                Text = LocalizedResources.WIZARD_PREVIEW_BANNER;

                return;
            }
            else
            {
                pnlIntro.Hide();
                pnlPage.Show();
                controlPanel.Show();
            }

            WizardPage page = pages[index];

            if (!pnlPage.Controls.Contains(page))
            {
                pnlPage.Controls.Add(page);
            }

            CancelEventArgs e = new CancelEventArgs();
            page.OnSetActive(e);

            // A veto while the intro is current leaves the intro on screen.
            if (e.Cancel && activePage == null)
            {
                pnlIntro.Show();
                pnlPage.Hide();
                controlPanel.Hide();
            }

            if (!e.Cancel)
            {
                page.Visible = true;
                // Both link labels are hidden on every accepted switch, so only the switch below
                // can show one, and only for the login or enterprise-wizard page.
                txtCreateEnterprise.Hide();
                txtEnterpriseLogin.Hide();

                activePage = page;
                curPageIdx = index;
                String curPageName = pages[index].Name;
                switch (curPageName)
                {
                    case "pageWelcome":
                        //Do nothing
                        break;
                    case "pageLogin":
                        txtCreateEnterprise.Show();
                        break;
                    case "pageEntWizard":
                        txtEnterpriseLogin.Show();
                        break;
                    case "pageProgress":
                        break;
                    case "pageSyncDirectory":
                        break;
                    case "pageSyncDirectoryEnt":
                        break;
                    case "pageSyncDirectoryLocalDir":
                        break;
                    case "pageVerifyKey":
                        break;
                    case "pageComplete":
                        break;
                    default:
                        break;
                }
            }
            // Hides every page other than the active one; after an intro-time veto activePage is
            // null, so every page is hidden.
            foreach (WizardPage p in pages)
            {
                if (p != activePage)
                {
                    p.Visible = false;
                }
            }
        }

        /// <summary>
        /// Resets all five buttons to hidden and disabled, then shows the requested ones. The two
        /// finish-with-help buttons take precedence: if either is requested, Back, Next and Finish
        /// stay hidden. Otherwise Back is independent, and Finish wins over Next when both are set.
        /// If neither Finish nor Next is requested, AcceptButton keeps its previous value.
        /// </summary>
        public void SetWizardButtons(WizardButtons buttons)
        {
            btnBack.Visible = false;
            btnBack.Enabled = false;
            btnNext.Visible = false;
            btnNext.Enabled = false;
            btnFinish.Visible = false;
            btnFinish.Enabled = false;
            btnFinishAndReadHelp.Visible = false;
            btnFinishAndReadHelp.Enabled = false;
            btnFinishWithoutHelp.Visible = false;
            btnFinishWithoutHelp.Enabled = false;

            if ((buttons & WizardButtons.FinishAndReadHelp) != 0 ||
                (buttons & WizardButtons.FinishWithoutHelp) != 0)
            {
                if ((buttons & WizardButtons.FinishAndReadHelp) != 0)
                {
                    btnFinishAndReadHelp.Visible = true;
                    btnFinishAndReadHelp.Enabled = true;
                    AcceptButton = btnFinishAndReadHelp;
                }
                if ((buttons & WizardButtons.FinishWithoutHelp) != 0)
                {
                    btnFinishWithoutHelp.Visible = true;
                    btnFinishWithoutHelp.Enabled = true;
                }
                return;
            }

            if ((buttons & WizardButtons.Back) != 0)
            {
                btnBack.Visible = true;
                btnBack.Enabled = true;
            }
            if ((buttons & WizardButtons.Finish) != 0)
            {
                btnFinish.Visible = true;
                btnFinish.Enabled = true;
                AcceptButton = btnFinish;
            }
            else if ((buttons & WizardButtons.Next) != 0)
            {
                btnNext.Visible = true;
                btnNext.Enabled = true;
                AcceptButton = btnNext;
            }
        }

        /// <summary>
        /// Changes only Enabled, so it affects just the buttons SetWizardButtons already made
        /// visible.
        /// </summary>
        public void SetWizardButtonsEnabled(WizardButtons buttons)
        {
            btnBack.Enabled = (buttons & WizardButtons.Back) != 0;
            btnNext.Enabled = (buttons & WizardButtons.Next) != 0;
            btnFinish.Enabled = (buttons & WizardButtons.Finish) != 0;
            btnFinishAndReadHelp.Enabled = (buttons & WizardButtons.FinishAndReadHelp) != 0;
            btnFinishWithoutHelp.Enabled = (buttons & WizardButtons.FinishWithoutHelp) != 0;
        }

        /// <summary>
        /// A target outside the list falls back to the current index. For example, with 4 pages,
        /// being on index 3 and offset +1 gives 4, which becomes 3, so the current page is
        /// activated again and asked once more through OnSetActive.
        /// </summary>
        private WizardPageEventArgs CreatePageChangingEventArgs(int changingOffset)
        {
            int newPageIndex = curPageIdx + changingOffset;
            if (newPageIndex < 0 || newPageIndex >= pages.Count)
            {
                newPageIndex = curPageIdx;
            }

            return new WizardPageEventArgs
            {
                NewPageIndex = newPageIndex,
                Cancel = false
            };
        }

        /// <summary>
        /// A page handler that filled NewPageName overrides the computed index.
        /// </summary>
        private void ProcessPageChanging(WizardPageEventArgs e)
        {
            if (!e.Cancel)
            {
                if (e.NewPageName != null)
                {
                    SetActivePage(e.NewPageName);
                }
                else
                {
                    SetActivePage(e.NewPageIndex);
                }
            }
        }

        /// <summary>
        /// Reads activePage, so it relies on a page being active, which holds while the button
        /// panel is shown.
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            WizardPageEventArgs args = null;
            if (activePage.BackPageName.Equals("pageCompanion"))
            {
                args = new WizardPageEventArgs();
                args.NewPageIndex = DefaultMode;
            }
            else 
            {
                args = CreatePageChangingEventArgs(-1);
            }
            activePage.OnWizardBack(args);

            ProcessPageChanging(args);
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            WizardPageEventArgs args = CreatePageChangingEventArgs(1);

            activePage.OnWizardNext(args);

            ProcessPageChanging(args);
        }

        /// <summary>
        /// Finish is copied to a local before the null check so the invocation uses the handlers
        /// present at that moment.
        /// </summary>
        private void btnFinish_Click(object sender, EventArgs e)
        {
            Action finishAction = Finish;
            if (finishAction != null)
            {
                finishAction();
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// The offset is chosen so that adding it to the current index lands on the help page. For
        /// example, help at 5 and current at 3 give +2, which targets 5. If helpPage is not in the
        /// list, IndexOf gives -1, the target becomes -1, and CreatePageChangingEventArgs falls
        /// back to staying put.
        /// </summary>
        private void btnFinishAndReadHelp_Click(object sender, EventArgs e)
        {
            int helpIdx = pages.IndexOf(helpPage);
            int curIdx = pages.IndexOf(activePage);
            WizardPageEventArgs args = CreatePageChangingEventArgs(helpIdx - curIdx);

            activePage.OnWizardFinishAndViewHelp(args);
            if (!args.Cancel)
            {
                // Recorded before the page switch so a later close from the completion page is not
                // intercepted.
                loginSucceed = true;
            }
            ProcessPageChanging(args);
        }

        /// <summary>
        /// Closes only when the page does not cancel; a cancel leaves the wizard open and
        /// loginSucceed unchanged.
        /// </summary>
        private void btnFinishWithoutHelp_Click(object sender, EventArgs e)
        {
            CancelEventArgs args = new CancelEventArgs();
            activePage.OnWizardFinishWithoutHelp(args);
            if (args.Cancel)
            {
                return;
            }
            loginSucceed = true;
            Close();
        }

        /// <summary>
        /// Only one button is pressed, checked in the order Finish, Next, Back; flags with none of
        /// these three, such as the finish-with-help ones alone, throw.
        /// </summary>
        public void PressButtons(WizardButtons buttons)
        {
            if ((buttons & WizardButtons.Finish) == WizardButtons.Finish)
            {
                btnFinish.PerformClick();
            }
            else if ((buttons & WizardButtons.Next) == WizardButtons.Next)
            {
                btnNext.PerformClick();
            }
            else if ((buttons & WizardButtons.Back) == WizardButtons.Back)
            {
                btnBack.PerformClick();
            }
            else
            {
                throw new ArgumentException("Unsupport WizardButtons: " + buttons.ToString());
            }
        }

        public WizardPage HelpPage
        {
            get { return helpPage; }
            set { helpPage = value; }
        }

        /// <summary>
        /// Subclasses add their pages to this same list, after the placeholder in slot 0.
        /// </summary>
        protected List<WizardPage> Pages
        {
            get
            {
                return pages;
            }
        }

        protected WizardPage ActivePage
        {
            get
            {
                return activePage;
            }
        }

        private void btnLogIn_Click(object sender, EventArgs e)
        {
            GotoLoginPage(false);
        }

        private void btnSignUp_Click(object sender, EventArgs e)
        {
            SetActivePage("pageRegister");
        }

        private void btnPrevPic_Click(object sender, EventArgs e)
        {
            slideShow1.PrevPic();
            UpdatePicBtnsVisibility();
            timer.Stop();
        }

        private void btnNextPic_Click(object sender, EventArgs e)
        {
            slideShow1.NextPic();
            UpdatePicBtnsVisibility();
            timer.Stop();
        }

        private void UpdatePicBtnsVisibility()
        {
            btnPrevPic.Visible = slideShow1.CanPrev;
            btnNextPic.Visible = slideShow1.CanNext;
        }

        private void txtCreateEnterprise_Click(object sender, EventArgs e)
        {
            WebLinks.OpenHelpLinkB();
        }

        private void txtEnterpriseLogin_Click(object sender, EventArgs e)
        {
            bool opened = WebLinks.OpenHelpLinkA();
        }

        protected void GotoLoginPage(bool isEnterprise)
        {
            // The page named "pageLogin" must be a LoginPage; otherwise the as cast yields null
            // and the call throws before the switch.
            int idx = GetPageIndex("pageLogin");
            (pages[idx] as LoginPage).SetEnterpriseMode(isEnterprise);
            SetActivePage(idx);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, applies localised layout from the form's resources, and attaches
        /// the click, paint and load handlers used above; pnlIntro, pnlPage and controlPanel are
        /// siblings on the form, and SetActivePage toggles between them.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardSheet));
            this.controlPanel = new System.Windows.Forms.Panel();
            this.txtEnterpriseLogin = new System.Windows.Forms.Label();
            this.txtCreateEnterprise = new System.Windows.Forms.Label();
            this.btnFinishWithoutHelp = new System.Windows.Forms.Button();
            this.btnFinishAndReadHelp = new System.Windows.Forms.Button();
            this.etchedLine1 = new EtchedLine();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnFinish = new System.Windows.Forms.Button();
            this.pnlPage = new System.Windows.Forms.Panel();
            this.pnlIntro = new System.Windows.Forms.Panel();
            this.btnSignUp = new PicButton();
            this.btnSignIn = new PicButton();
            this.slideShow1 = new SlideShow();
            this.btnPrevPic = new PicButton();
            this.btnNextPic = new PicButton();
            this.controlPanel.SuspendLayout();
            this.pnlIntro.SuspendLayout();
            this.slideShow1.SuspendLayout();
            this.SuspendLayout();
            // 
            // controlPanel
            // 
            resources.ApplyResources(this.controlPanel, "controlPanel");
            this.controlPanel.BackColor = System.Drawing.Color.White;
            this.controlPanel.Controls.Add(this.txtEnterpriseLogin);
            this.controlPanel.Controls.Add(this.txtCreateEnterprise);
            this.controlPanel.Controls.Add(this.btnFinishWithoutHelp);
            this.controlPanel.Controls.Add(this.btnFinishAndReadHelp);
            this.controlPanel.Controls.Add(this.etchedLine1);
            this.controlPanel.Controls.Add(this.btnBack);
            this.controlPanel.Controls.Add(this.btnNext);
            this.controlPanel.Controls.Add(this.btnFinish);
            this.controlPanel.Name = "controlPanel";
            // 
            // txtEnterpriseLogin
            // 
            resources.ApplyResources(this.txtEnterpriseLogin, "txtEnterpriseLogin");
            this.txtEnterpriseLogin.Cursor = System.Windows.Forms.Cursors.Hand;
            this.txtEnterpriseLogin.ForeColor = System.Drawing.Color.Blue;
            this.txtEnterpriseLogin.Name = "txtEnterpriseLogin";
            this.txtEnterpriseLogin.Click += new System.EventHandler(this.txtEnterpriseLogin_Click);
            // 
            // txtCreateEnterprise
            // 
            resources.ApplyResources(this.txtCreateEnterprise, "txtCreateEnterprise");
            this.txtCreateEnterprise.Cursor = System.Windows.Forms.Cursors.Hand;
            this.txtCreateEnterprise.ForeColor = System.Drawing.Color.Blue;
            this.txtCreateEnterprise.Name = "txtCreateEnterprise";
            this.txtCreateEnterprise.Click += new System.EventHandler(this.txtCreateEnterprise_Click);
            // 
            // btnFinishWithoutHelp
            // 
            resources.ApplyResources(this.btnFinishWithoutHelp, "btnFinishWithoutHelp");
            this.btnFinishWithoutHelp.Name = "btnFinishWithoutHelp";
            this.btnFinishWithoutHelp.UseVisualStyleBackColor = true;
            this.btnFinishWithoutHelp.Click += new System.EventHandler(this.btnFinishWithoutHelp_Click);
            // 
            // btnFinishAndReadHelp
            // 
            resources.ApplyResources(this.btnFinishAndReadHelp, "btnFinishAndReadHelp");
            this.btnFinishAndReadHelp.Name = "btnFinishAndReadHelp";
            this.btnFinishAndReadHelp.UseVisualStyleBackColor = true;
            this.btnFinishAndReadHelp.Click += new System.EventHandler(this.btnFinishAndReadHelp_Click);
            // 
            // etchedLine1
            // 
            resources.ApplyResources(this.etchedLine1, "etchedLine1");
            this.etchedLine1.Name = "etchedLine1";
            // 
            // btnBack
            // 
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.Name = "btnBack";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnNext
            // 
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnFinish
            // 
            resources.ApplyResources(this.btnFinish, "btnFinish");
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.UseVisualStyleBackColor = true;
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // pnlPage
            // 
            resources.ApplyResources(this.pnlPage, "pnlPage");
            this.pnlPage.BackColor = System.Drawing.Color.White;
            this.pnlPage.Name = "pnlPage";
            // 
            // pnlIntro
            // 
            resources.ApplyResources(this.pnlIntro, "pnlIntro");
            this.pnlIntro.BackColor = System.Drawing.Color.White;
            this.pnlIntro.Controls.Add(this.btnSignUp);
            this.pnlIntro.Controls.Add(this.btnSignIn);
            this.pnlIntro.Controls.Add(this.slideShow1);
            this.pnlIntro.Name = "pnlIntro";
            // 
            // btnSignUp
            // 
            resources.ApplyResources(this.btnSignUp, "btnSignUp");
            this.btnSignUp.BackColor = System.Drawing.Color.Transparent;
            this.btnSignUp.BackgroundImage = LocalizedResources.SignUp_Normal;
            this.btnSignUp.FlatAppearance.BorderSize = 0;
            this.btnSignUp.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnSignUp.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnSignUp.HoverImage = LocalizedResources.SignUp_Hover;
            this.btnSignUp.Name = "btnSignUp";
            this.btnSignUp.NormalImage = LocalizedResources.SignUp_Normal;
            this.btnSignUp.PressImage = LocalizedResources.SignUp_Press;
            this.btnSignUp.UseVisualStyleBackColor = true;
            this.btnSignUp.Click += new System.EventHandler(this.btnSignUp_Click);
            // 
            // btnSignIn
            // 
            resources.ApplyResources(this.btnSignIn, "btnSignIn");
            this.btnSignIn.BackColor = System.Drawing.Color.Transparent;
            this.btnSignIn.BackgroundImage = LocalizedResources.SignIn_Normal;
            this.btnSignIn.FlatAppearance.BorderSize = 0;
            this.btnSignIn.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnSignIn.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnSignIn.HoverImage = LocalizedResources.SignIn_Hover;
            this.btnSignIn.Name = "btnSignIn";
            this.btnSignIn.NormalImage = LocalizedResources.SignIn_Normal;
            this.btnSignIn.PressImage = LocalizedResources.SignIn_Press;
            this.btnSignIn.UseVisualStyleBackColor = true;
            this.btnSignIn.Click += new System.EventHandler(this.btnLogIn_Click);
            // 
            // slideShow1
            // 
            resources.ApplyResources(this.slideShow1, "slideShow1");
            this.slideShow1.BackgroundColor = System.Drawing.Color.White;
            this.slideShow1.Controls.Add(this.btnPrevPic);
            this.slideShow1.Controls.Add(this.btnNextPic);
            this.slideShow1.DurationTime = 700L;
            this.slideShow1.Name = "slideShow1";
            this.slideShow1.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintIndicator);
            this.slideShow1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnClickIndicatorArea);
            // 
            // btnPrevPic
            // 
            resources.ApplyResources(this.btnPrevPic, "btnPrevPic");
            this.btnPrevPic.BackColor = System.Drawing.Color.Transparent;
            this.btnPrevPic.BackgroundImage = LocalizedResources.prev_pic;
            this.btnPrevPic.FlatAppearance.BorderSize = 0;
            this.btnPrevPic.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnPrevPic.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnPrevPic.HoverImage = null;
            this.btnPrevPic.Name = "btnPrevPic";
            this.btnPrevPic.NormalImage = null;
            this.btnPrevPic.PressImage = null;
            this.btnPrevPic.UseVisualStyleBackColor = true;
            this.btnPrevPic.Click += new System.EventHandler(this.btnPrevPic_Click);
            // 
            // btnNextPic
            // 
            resources.ApplyResources(this.btnNextPic, "btnNextPic");
            this.btnNextPic.BackColor = System.Drawing.Color.Transparent;
            this.btnNextPic.BackgroundImage = LocalizedResources.next_pic;
            this.btnNextPic.FlatAppearance.BorderSize = 0;
            this.btnNextPic.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnNextPic.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnNextPic.HoverImage = null;
            this.btnNextPic.Name = "btnNextPic";
            this.btnNextPic.NormalImage = null;
            this.btnNextPic.PressImage = null;
            this.btnNextPic.UseVisualStyleBackColor = true;
            this.btnNextPic.Click += new System.EventHandler(this.btnNextPic_Click);
            // 
            // WizardSheet
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlIntro);
            this.Controls.Add(this.pnlPage);
            this.Controls.Add(this.controlPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WizardSheet";
            this.Load += new System.EventHandler(this.WizardSheet_Load);
            this.controlPanel.ResumeLayout(false);
            this.controlPanel.PerformLayout();
            this.pnlIntro.ResumeLayout(false);
            this.slideShow1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The timer handler is detached and the slideshow cleared before the check. On the
        /// completion page without a recorded success, this close is cancelled and the
        /// finish-without-help path runs instead. If that path is not cancelled, it sets
        /// loginSucceed and calls Close again, which this handler then lets through.
        /// </summary>
        private void WizardSheet_Closing(object sender, CancelEventArgs e)
        {
            timer.Tick -= timer_Tick;
            slideShow1.Clear();
            if (activePage is CompletePage && !loginSucceed)
            {
                e.Cancel = true;
                btnFinishWithoutHelp.PerformClick();
            }
        }
    }
}
