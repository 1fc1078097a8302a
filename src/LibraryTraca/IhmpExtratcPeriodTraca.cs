/*
 * Lets the operator pick a start and a stop date from a remote trace server and ask that server to
 * extract the chosen period. LoadXml reads position, size, server URL and captions from an XML
 * node, wires the event handlers and connects through a remoting proxy. The connection state kept
 * in _EtatServer drives the status panel colour, the message text and whether the extract button
 * is enabled. When that state is 1, the date list fetched from the server fills both combo boxes.
 * Child controls are sized and placed only when the host sets the width or height.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using Milavik.Collecteur;
using System.Xml;
using Jalberex.ServerTraca;

namespace Jalberex.Ihmp.LibraryTraca
{
    public class IhmpExtratcPeriodTraca : UserControl, InterfacesControles.IPropertyControl, Milavik.Ihmp.Data.IControlApi, Milavik.Ihmp.Data.IIhmpXml, Milavik.Ihmp.Data.IControlApiOwnerCtrl
    {
        #region Variables Protected

        protected string _Hauteur;
        protected string _Largeur;
        protected string _PosX;
        protected string _PosY;
        protected string _AlignY;
        protected string _AlignX;
        protected string _IDRow;
        protected Label _LBLStart = new Label();
        protected Label _LBLStop = new Label();
        protected ComboBox _CBStartDate = new ComboBox();
        protected ComboBox _CBStopDate = new ComboBox();
        protected Panel _PAEtatServer = new Panel();
        protected Button _PBExtract = new Button();
        protected Label _MessageActions = new Label();
        protected string _TextPBStart = "";
        protected string _TextPBStop = "";
        protected string _TextPBExtract = "";
        protected string _URLServerTraca;
        /// <summary>
        /// Remote proxy created by fInitConnexionServerTraca. If no proxy was ever created, calling
        /// it throws, and the handlers' catch blocks turn that into a failure state.
        /// </summary>
        protected Jalberex.ServerTraca.IServerTraca _RefServerTraca;
        protected int _EtatServer;   // -1 : Connexion KO, 0 : Server KO, 1 : Server OK and Connexion OK
        /// <summary>
        /// Dates offered by the server, in server order. Both combo boxes hold one item per entry
        /// in the same order, so a combo's SelectedIndex indexes straight into this array.
        /// </summary>
        protected DateTime[] _DatesPeriod;     

        #endregion

        #region Implementation IPropertyControl

        /// <summary>
        /// Gestion IPropertyControl
        /// </summary>
        public string Hauteur { get { return _Hauteur; } }
        public string Largeur { get { return _Largeur; } }
        public string PosX { get { return _PosX; } }
        public string PosY { get { return _PosY; } }
        public string AlignX { get { return _AlignX; } }
        public string AlignY { get { return _AlignY; } }
        public string IDRow { get { return _IDRow; } }
               
        #endregion

        #region Implementation IControlApi

        /// <summary>
        /// Gestion IControle
        /// </summary>
        public IList<Milavik.Ihmp.Data.Condition> ListeConditions() { return null; }
        public IList<Milavik.Ihmp.Data.VariableDC> ListeVariablesDC() { return null; }
        public void UpdateConditions(System.Collections.Generic.List<Milavik.Ihmp.Data.Condition> passeAVrai, List<Milavik.Ihmp.Data.Condition> passeAFaux) { }
        public void UpdateVariables(System.Collections.Generic.Dictionary<Milavik.Ihmp.Data.VariableDC, Milavik.Collecteur.Evolution> _VariablesDCEvol) { }
        public bool UseUpdateConditions() { return false; }
        public bool UseUpdateVariables() { return false; }

        #endregion

        #region Implementation IIhmpXml
        /// <summary>
        /// Position, size, row and URL come from attributes of the node, while the three captions
        /// come from child nodes. The connection is attempted here at load time, before any layout,
        /// so the status and the dates are ready when the host later sizes the control.
        /// </summary>
        public void LoadXml(XmlNode curNode, StringWriter strWr)
        {
            // recupere des parametres du noeud XML
            _PosX = XmlDataTools.ReadAttributeTextValue(curNode, "PosX", strWr);
            _PosY = XmlDataTools.ReadAttributeTextValue(curNode, "PosY", strWr);
            _Hauteur = XmlDataTools.ReadAttributeTextValue(curNode, "Height", strWr);
            _Largeur = XmlDataTools.ReadAttributeTextValue(curNode, "Width", strWr);
            _IDRow = XmlDataTools.ReadAttributeTextValue(curNode, "Row", strWr);
            _URLServerTraca = XmlDataTools.ReadAttributeTextValue(curNode, "URL", strWr);
            _TextPBStart = XmlDataTools.ReadNodeTextValue(curNode, "BPStart", strWr);
            _TextPBStop = XmlDataTools.ReadNodeTextValue(curNode, "BPStop", strWr);
            _TextPBExtract = XmlDataTools.ReadNodeTextValue(curNode, "BPExtract", strWr);

            _PBExtract.Click += new EventHandler(GestionExtract);
            // Clicking the status panel or the message docked inside it retries the connection.
            _PAEtatServer.Click += new EventHandler(RelanceConnexion);
            _CBStartDate.SelectedIndexChanged += new EventHandler(GestionSelectDate);
            _CBStopDate.SelectedIndexChanged += new EventHandler(GestionSelectDate);
            _MessageActions.Click += new EventHandler(RelanceConnexion);
            _MessageActions.Dock = DockStyle.Fill;
            _MessageActions.TextAlign = ContentAlignment.MiddleCenter;
            _MessageActions.BackColor = System.Drawing.Color.Transparent;
            _PAEtatServer.Controls.Add(_MessageActions);

            // The order matters: the state is computed first, then shown, then used to decide
            // whether dates are requested at all, because fDateFromServerToComboBox only calls the
            // server when the state is 1.
            _EtatServer = fInitConnexionServerTraca(_URLServerTraca);
            fMajVoyantEtat(_EtatServer);  
            fDateFromServerToComboBox(_EtatServer);           
        }

        private void GestionSelectDate(object sender, EventArgs e)
        {
            // Both lists share one order, so comparing indices compares dates. The guard skips
            // while a list is empty: filling the start list fires this handler while the stop list
            // still has index -1.
            if ((_CBStopDate.SelectedIndex >= 0) && (_CBStartDate.SelectedIndex >= 0))
            {
                // A start later than the stop drags the stop along, e.g. start 3 and stop 1 set
                // stop to 3. That raises this handler again, which then finds equal indices and
                // stops.
                if (_CBStartDate.SelectedIndex > _CBStopDate.SelectedIndex)
                    _CBStopDate.SelectedIndex = _CBStartDate.SelectedIndex;
            }
        }

        private void RelanceConnexion(object sender, EventArgs e)
        {
            _MessageActions.Text = "Connexion...";
            _PAEtatServer.BackColor = System.Drawing.Color.Transparent;
            // Refresh paints "Connexion..." before the blocking remote calls that follow.
            this.Refresh();

            _EtatServer = fInitConnexionServerTraca(_URLServerTraca);
            fMajVoyantEtat(_EtatServer);
            fDateFromServerToComboBox(_EtatServer);
        }

        private void GestionExtract(object sender, EventArgs e)
        {
            DateTime startDate, stopDate;

            try
            {
                _MessageActions.Text = "Extract ...";
                // The button is disabled and the screen repainted before the remote work, so a
                // second extract cannot start while this one runs.
                _PBExtract.Enabled = false;
                this.Refresh();

                // The state is checked again just before extracting. On any value other than 1 the
                // method returns, leaving the button as fMajVoyantEtat set it.
                _EtatServer = _RefServerTraca.EtatServer();
                fMajVoyantEtat(_EtatServer);

                if (_EtatServer != 1)
                    return;

                // An index of -1 (nothing selected) throws here and ends in the catch below.
                startDate = _DatesPeriod[_CBStartDate.SelectedIndex];
                stopDate = _DatesPeriod[_CBStopDate.SelectedIndex];

                _RefServerTraca.ExtractPeriod(startDate, stopDate);

                _PBExtract.Enabled = true;
                _MessageActions.Text = "";
                this.Refresh();
            }
            catch (Exception )
            {
                // Any failure here, whether a remote error, a missing proxy or no selection, shows
                // the red light and "Connexion failed". The default branch leaves Enabled
                // untouched, so the button stays disabled as set above.
                fMajVoyantEtat(-1);
            }
        }

        /// <summary>
        /// Maps a state to a colour: 1 is green with the button enabled; 0 is red and 2 is orange,
        /// both with the button disabled.
        /// </summary>
        private void fMajVoyantEtat(int StateServer)
        {
            switch (StateServer)
            {
                case 0:
                    _PAEtatServer.BackColor = System.Drawing.Color.Red;
                    _MessageActions.Text = "Connexion failed";
                    _PBExtract.Enabled = false;
                    this.Refresh();
                    break;

                case 1:
                    _PAEtatServer.BackColor = System.Drawing.Color.Green;
                    _MessageActions.Text = "";
                    _PBExtract.Enabled = true;
                    this.Refresh();
                    break;

                case 2:
                    _PAEtatServer.BackColor = System.Drawing.Color.Orange;
                    _MessageActions.Text = "";
                    _PBExtract.Enabled = false;
                    this.Refresh();
                    break;

                // Covers -1 and every other value. It neither repaints nor changes the button.
                default:
                    _PAEtatServer.BackColor = System.Drawing.Color.Red;
                    _MessageActions.Text = "Connexion failed";
                    break;
            }
        }

        private void fDateFromServerToComboBox(int StateServer)
        {
            // The lists are cleared even when disconnected, so dates from an earlier connection
            // never stay selectable.
            _CBStartDate.Items.Clear();
            _CBStopDate.Items.Clear();
            _CBStartDate.Text = "";
            _CBStopDate.Text = "";

            if (StateServer != 1)
                return;

            _DatesPeriod = _RefServerTraca.Period();

            if ((_DatesPeriod != null) && (_DatesPeriod.Length != 0))
            {
                for (int i = 0; i < _DatesPeriod.Length; i++)
                {
                    _CBStartDate.Items.Add(_DatesPeriod[i].ToString("dd/MM/yyyy"));
                }
                // The start defaults to the first entry and the stop (below) to the last, so the
                // whole period is preselected.
                _CBStartDate.SelectedIndex = 0;
                for (int i = 0; i < _DatesPeriod.Length; i++)
                {
                    _CBStopDate.Items.Add(_DatesPeriod[i].ToString("dd/MM/yyyy"));
                }
                _CBStopDate.SelectedIndex = _CBStopDate.Items.Count - 1;
            }
        }
        
        private void fConstruireControle()
        {
            int Marge = 2;
            // The row holds two labels of width Largeur plus four controls of width 2*Largeur,
            // with five 2-pixel gaps. For a width of 510, Largeur is 50 and the controls start at
            // x = 0, 52, 154, 206, 308 and 410, so the status panel ends exactly at 510.
            int Largeur = (this.Width - 5*Marge)/10;
            int Decal = 0;

            _LBLStart.Width = _LBLStop.Width = Largeur;
            _CBStartDate.Width = _CBStopDate.Width = _PAEtatServer.Width = _PBExtract.Width = Largeur*2;

            // Every child is 2 pixels shorter than the control and sits at y = 0.
            _LBLStart.Height = _LBLStop.Height = _CBStartDate.Height = _CBStopDate.Height = _PAEtatServer.Height = _PBExtract.Height = this.Height - 2;
            
            _LBLStart.Location = new Point(Decal, 0);
            // Empty or missing captions from the XML fall back to the built-in texts.
            if (_TextPBStart != "" && _TextPBStart != null)
                _LBLStart.Text = _TextPBStart;
            else
                _LBLStart.Text = "START : ";
            _LBLStart.TextAlign = ContentAlignment.MiddleCenter;
            Decal = _LBLStart.Width + Marge;

            _CBStartDate.Location = new Point(Decal, 0);
            Decal = Decal + _CBStartDate.Width + Marge;

            _LBLStop.Location = new Point(Decal, 0);
            if (_TextPBStop != "" && _TextPBStop != null)
                _LBLStop.Text = _TextPBStop;
            else
                _LBLStop.Text = "STOP : ";
            _LBLStop.TextAlign = ContentAlignment.MiddleCenter;            
            Decal = Decal + _LBLStop.Width + Marge;

            _CBStopDate.Location = new Point(Decal, 0);
            Decal = Decal + _CBStopDate.Width + Marge;

            _PBExtract.Location = new Point(Decal, 0);
            if (_TextPBExtract != "" && _TextPBExtract != null)
                _PBExtract.Text = _TextPBExtract;
            else
                _PBExtract.Text = "EXTRACT";
            _PBExtract.TextAlign = ContentAlignment.MiddleCenter;
            Decal = Decal + _PBExtract.Width + Marge;

            _PAEtatServer.Location = new Point(Decal, 0);

            this.Controls.Add(_LBLStart);
            this.Controls.Add(_LBLStop);
            this.Controls.Add(_CBStartDate);
            this.Controls.Add(_CBStopDate);
            this.Controls.Add(_PAEtatServer);
            this.Controls.Add(_PBExtract);
        }

        /// <summary>
        /// This property is write-only. The font is scaled from the height and then copied to the
        /// children, because they were created with their own fonts.
        /// </summary>
        public int ValHeight
        {
            set
            {
                this.Height = value;
                // A height of 40 gives 0.3 * 40 = 12-point bold text.
                this.Font = CalculFont(this.Height);

                if (_LBLStart != null && _LBLStop != null && _CBStartDate != null && _CBStopDate != null && _PBExtract != null)
                {
                    _LBLStart.Font = _LBLStop.Font = _CBStartDate.Font = _CBStopDate.Font = _PBExtract.Font = this.Font;
                }
            }
        }

        private void fRefreshComboBox() 
        {

        }

        /// <summary>
        /// Returns 1 when the server reports any state other than 0, and -1 otherwise, for an empty
        /// URL, or when an exception is thrown. It never returns 0 or 2, so the red "0" and orange
        /// "2" displays only come from the raw value read in GestionExtract.
        /// </summary>
        private int fInitConnexionServerTraca(string URL)
        {
            try
            {
                if (URL != "")
                {
                    // Activator.GetObject only builds the remoting proxy. An unreachable server
                    // shows up at the first remote call on the next line, where the exception is
                    // caught below.
                    _RefServerTraca = (IServerTraca)Activator.GetObject(typeof(IServerTraca), URL);

                    if (_RefServerTraca.EtatServer() != 0)
                        return 1;
                    else
                        return -1;
                }
                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        #endregion

        #region Implémentation IControlApiOwnerCtrl

        /// <summary>
        /// The control is its own API object.
        /// </summary>
        public Milavik.Ihmp.Data.IControlApi GetControlApi()
        {
            return this;
        }

        #endregion

        private System.Drawing.Font CalculFont(int HauteurControl)
        {
            return new Font("Microsoft Sans Serif", 0.3f * HauteurControl, FontStyle.Bold, GraphicsUnit.Point, 0);
        }

        public string GetLargeurControl()
        {
            return _Largeur;
        }

        public string GetHauteurControl()
        {
            return _Hauteur;
        }

        public int GetWidthControl()
        {
            return this.Width;
        }

        public int GetHeightControl()
        {
            return this.Height;
        }

        public string GetIDRowControl()
        {
            return _IDRow;
        }

        public string GetAlignXControl()
        {
            return _AlignX;
        }

        public string GetPosXControl()
        {
            return _PosX;
        }

        public string GetPosYControl()
        {
            return _PosY;
        }

        public Control GetControl()
        {
            return this;
        }

        public string GetNameControl()
        {
            // No name is reported for this control.
            return "";
        }

        public void SetHeightControl(int valeur)
        {
            // The height and font are set before the layout runs, so the rebuilt children take the
            // new height.
            ValHeight = valeur;
            fConstruireControle();
        }

        public void SetWidthControl(int valeur)
        {
            this.Width = valeur;
            // The layout is rebuilt because every child width is derived from this.Width.
            fConstruireControle();
        }

        public void SetLocationControl(Point p)
        {
            this.Location = p;
        }

        /// <summary>
        /// Set the control to index Z=0 (first displayed)
        /// </summary>
        public void SetPosZ()
        {
            this.BringToFront();
        }
    }
}
