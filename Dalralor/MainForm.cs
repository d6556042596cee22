/*
 * Builds a two-column settings window and drives a stone-setting engine chosen by host version.
 * Picking a version creates that version's engine through ErstelleCorelDraw and hooks its progress
 * events in Verbinden. The constructor selects X7 only after subscribing, so an engine exists
 * before any button can be clicked. Start_Click counts the shapes in the chosen scope, then runs
 * SetStrassSteine between AppOptimation(0) and AppOptimation(1) on the UI thread, while the
 * engine's events move both progress bars and labels.
 */
using System;
using System.Windows.Forms;
using xClass;

namespace Dalralor
{
    /// <summary>
    /// Main window: chooses the host version and the shapes, takes the stone settings and runs
    /// SetStrassSteine of that version's ICorelDraw, showing its progress.
    /// </summary>
    public class MainForm : Form
    {
        private ICorelDraw corelDraw;

        /// <summary>
        /// With two columns, each Zeile call fills one row: its label goes to the left cell and its
        /// control to the right.
        /// </summary>
        private TableLayoutPanel tabelle = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
        private ComboBox version = Auswahlliste("X3", "X5", "X7");
        private RadioButton alleEbenen = new RadioButton { Text = "Alle Ebenen der Seite", AutoSize = true };
        private RadioButton aktiveEbene = new RadioButton { Text = "Aktive Ebene", AutoSize = true };
        private RadioButton auswahl = new RadioButton { Text = "Auswahl", AutoSize = true, Checked = true };
        private CheckBox konturStrass = Kontrollkasten("Kontur", true);
        private NumericUpDown durchmesserMM = Zahl(0.01m, 100, 3);
        private NumericUpDown abstandEingabe = Zahl(0.01m, 100, 4);
        private NumericUpDown grenzWinkel = Zahl(0, 360, 30);
        private CheckBox check2 = Kontrollkasten("Füllung", false);
        private NumericUpDown durchmesserMM2 = Zahl(0.01m, 100, 3);
        private NumericUpDown abstandEingabe2 = Zahl(0.01m, 100, 4);
        private NumericUpDown grenzWinkel2 = Zahl(0, 360, 30);
        private CheckBox check3 = Kontrollkasten("Nur gefüllte Objekte", true);
        private CheckBox check4 = Kontrollkasten("Eigene Füllebene", false);
        private ComboBox fillPattern = Auswahlliste("0 - Konturringe", "1 - Linien im Füllwinkel", "2 - Reihen", "3 - Reihen versetzt");
        /// <summary>
        /// Unlike the other numbers, this value is passed to SetStrassSteine as a decimal rather
        /// than cast to double.
        /// </summary>
        private NumericUpDown fillAngle = Zahl(-360, 360, 0);
        private CheckBox check1 = Kontrollkasten("Gleichmäßige Verteilung", false);
        private CheckBox check5 = Kontrollkasten("Doppelschnitt", false);
        private Button start = new Button { Text = "Start", AutoSize = true };
        private Button abbrechen = new Button { Text = "Abbrechen", AutoSize = true };
        private ProgressBar schritt = new ProgressBar { Width = 220 };
        private ProgressBar gesamt = new ProgressBar { Width = 220 };
        private Label vorgang = new Label { AutoSize = true };
        private Label steine = new Label { AutoSize = true };

        public MainForm()
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FlowLayoutPanel modus = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, WrapContents = false };
            modus.Controls.AddRange(new Control[] { alleEbenen, aktiveEbene, auswahl });
            FlowLayoutPanel knoepfe = new FlowLayoutPanel { AutoSize = true };
            knoepfe.Controls.AddRange(new Control[] { start, abbrechen });

            Zeile("Version", version);
            Zeile("Objekte", modus);
            Zeile("", konturStrass);
            Zeile("Durchmesser (mm)", durchmesserMM);
            Zeile("Abstand (mm)", abstandEingabe);
            Zeile("Grenzwinkel (°)", grenzWinkel);
            Zeile("", check2);
            Zeile("Durchmesser (mm)", durchmesserMM2);
            Zeile("Abstand (mm)", abstandEingabe2);
            Zeile("Grenzwinkel (°)", grenzWinkel2);
            Zeile("", check3);
            Zeile("", check4);
            Zeile("Füllmuster", fillPattern);
            Zeile("Füllwinkel (°)", fillAngle);
            Zeile("", check1);
            Zeile("", check5);
            Zeile("", knoepfe);
            Zeile("Schritt", schritt);
            Zeile("Gesamt", gesamt);
            Zeile("", vorgang);
            Zeile("", steine);
            Controls.Add(tabelle);

            // Index 2 selects "2 - Reihen", and SetStrassSteine receives the index itself as the
            // pattern.
            fillPattern.SelectedIndex = 2;
            // Without a contour layer the fill stones need a layer of their own.
            konturStrass.CheckedChanged += (s, e) =>
            {
                if (!konturStrass.Checked)
                    check4.Checked = true;
                // Re-checking the contour box only enables the own-layer box again; that box stays
                // checked until the user clears it.
                check4.Enabled = konturStrass.Checked;
            };
            version.SelectedIndexChanged += (s, e) => Verbinden(ErstelleCorelDraw(version.SelectedIndex));
            // This fires the handler above and creates the X7 engine now; if it were set before
            // subscribing, corelDraw would stay null until the user picked a version.
            version.SelectedIndex = 2;
            start.Click += Start_Click;
            // The classes call DoEvents while they work, so this button is heard during a run.
            abbrechen.Click += (s, e) => corelDraw.Cancel();
        }

        /// <summary>Creates the engine for host version X3 (0), X5 (1) or X7 (2).</summary>
        public static ICorelDraw ErstelleCorelDraw(int version)
        {
            // Any index other than 0 or 1 gives the X7 engine, including -1 when nothing is
            // selected.
            switch (version)
            {
                case 0: return new X3Class();
                case 1: return new X5_2Class();
                default: return new X7Class();
            }
        }

        private void Verbinden(ICorelDraw neu)
        {
            corelDraw = neu;
            corelDraw.setProgress += SetProgress;
            corelDraw.globAnzahlStepsChange += (s, e) => gesamt.Maximum = int.Parse(e.Text);
            // The step is capped at Maximum because ProgressBar.Value throws beyond it; with
            // Maximum 5, a step of 7 shows as 5.
            corelDraw.globAktualStepChange += (s, e) => gesamt.Value = Math.Min(int.Parse(e.Text), gesamt.Maximum);
            Text = "Dalralor - " + corelDraw.GetASMType().FullName;
        }

        private void SetProgress(object sender, ProgressIOEventArgs e)
        {
            // Step -1 marks the end of the run: the bar is filled, "Fertig." is shown, and the
            // stone count keeps its last value.
            if (e.Step == -1)
            {
                schritt.Value = 100;
                vorgang.Text = "Fertig.";
                return;
            }
            // P passes 100 when more stones fit than the estimate said.
            schritt.Value = Math.Max(0, Math.Min(100, e.P));
            vorgang.Text = e.Vorgang;
            steine.Text = "Strasssteine: " + e.AnzSteine.ToString();
        }

        private void Start_Click(object sender, EventArgs e)
        {
            // Scope codes: 1 for all layers of the page, 2 for the active layer, 3 for the
            // selection, which is checked by default.
            int modus = alleEbenen.Checked ? 1 : aktiveEbene.Checked ? 2 : 3;
            // With no shapes in that scope the run is skipped, and the button stays enabled.
            if (corelDraw.FoundShapes(modus) == 0)
            {
                MessageBox.Show("Es wurden keine Objekte gefunden!", "Dalralor", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The run is synchronous on the UI thread; disabling Start stops a second click,
            // handled during the engine's DoEvents calls, from starting a nested run.
            start.Enabled = false;
            corelDraw.AppOptimation(0);
            // The boolean arguments follow the engine's order, not the screen's: even
            // distribution, fill, filled objects only, own fill layer, double cut, then pattern
            // index, fill angle, and contour last.
            corelDraw.SetStrassSteine((double)durchmesserMM.Value, (double)abstandEingabe.Value, (double)grenzWinkel.Value,
                (double)durchmesserMM2.Value, (double)abstandEingabe2.Value, (double)grenzWinkel2.Value,
                check1.Checked, check2.Checked, check3.Checked, check4.Checked, check5.Checked, fillPattern.SelectedIndex, fillAngle.Value, konturStrass.Checked);
            corelDraw.AppOptimation(1);
            start.Enabled = true;
        }

        private void Zeile(string text, Control control)
        {
            tabelle.Controls.Add(new Label { Text = text, AutoSize = true, Anchor = AnchorStyles.Left });
            tabelle.Controls.Add(control);
        }

        private static NumericUpDown Zahl(decimal minimum, decimal maximum, decimal wert)
        {
            // Minimum and Maximum are set before Value so the default is checked against the new
            // range; NumericUpDown throws for a value outside it.
            return new NumericUpDown { Minimum = minimum, Maximum = maximum, Value = wert, DecimalPlaces = 2 };
        }

        private static CheckBox Kontrollkasten(string text, bool wert)
        {
            return new CheckBox { Text = text, Checked = wert, AutoSize = true };
        }

        private static ComboBox Auswahlliste(params string[] eintraege)
        {
            // DropDownList allows only the listed entries, so the selected index points to one of
            // them or is -1.
            ComboBox liste = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };
            liste.Items.AddRange(eintraege);
            return liste;
        }
    }
}
