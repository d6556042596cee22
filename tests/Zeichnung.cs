using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Dalralor;
using xClass;
using Xunit;

// DRAWING_FILE is one for the whole process, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A drawing for the stand-in host in a file of its own (layers A, B, ...), the engine that the
/// main window creates for it, and the message boxes of its runs, answered from a timer.
/// </summary>
class Zeichnung
{
    public readonly string Datei = Path.GetTempFileName();
    public readonly ICorelDraw CorelDraw;
    public readonly List<string> Meldungen = new List<string>();
    public DialogResult Antwort = DialogResult.Yes;

    public Zeichnung(int version, params string[] ebenen)
    {
        File.WriteAllText(Datei, "<svg>" + string.Concat(ebenen.Select((e, i) => "<g id=\"" + (char)('A' + i) + "\">" + e + "</g>")) + "</svg>");
        Environment.SetEnvironmentVariable("DRAWING_FILE", Datei);
        CorelDraw = MainForm.ErstelleCorelDraw(version);
    }

    /// <summary>Runs as the main window's Start does.</summary>
    public void Lauf(int modus = 1, double d = 1, double a = 3, double grenz = 30, double d2 = 1, double a2 = 3, bool check1 = false, bool fuellung = false,
        bool nurGefuellte = false, bool eigeneEbene = false, bool doppel = false, int muster = 0, decimal winkel = 0, bool kontur = true)
    {
        Beantworte(() =>
        {
            CorelDraw.FoundShapes(modus);
            CorelDraw.AppOptimation(0);
            CorelDraw.SetStrassSteine(d, a, grenz, d2, a2, grenz, check1, fuellung, nurGefuellte, eigeneEbene, doppel, muster, winkel, kontur);
            CorelDraw.AppOptimation(1);
        });
    }

    /// <summary>Notes the caption of each message box that the action shows and closes it with Antwort.</summary>
    public void Beantworte(Action aktion)
    {
        using (Timer timer = new Timer { Interval = 20 })
        {
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    Meldungen.Add(box.Text);
                    box.DialogResult = Antwort;
                }
            };
            timer.Start();
            aktion();
        }
    }

    public XElement Svg { get { return XDocument.Load(Datei).Root; } }

    public XElement Ebene(string id)
    {
        return Svg.Elements().FirstOrDefault(g => (string)g.Attribute("id") == id);
    }

    /// <summary>The centres of the stones on a layer.</summary>
    public List<double[]> Steine(string ebene)
    {
        return Ebene(ebene).Descendants().Where(e => e.Name.LocalName == "circle").Select(c => new[] { Zahl(c, "cx"), Zahl(c, "cy") }).ToList();
    }

    /// <summary>The places as "x y", sorted, joined by "|".</summary>
    public static string Orte(IEnumerable<double[]> steine)
    {
        return string.Join("|", steine.Select(s => Text(s[0]) + " " + Text(s[1])).OrderBy(t => t, StringComparer.Ordinal));
    }

    static string Text(double wert) { return (Math.Round(wert, 3) + 0.0).ToString(CultureInfo.InvariantCulture); }

    public static double Zahl(XElement e, string name) { return double.Parse((string)e.Attribute(name), CultureInfo.InvariantCulture); }
}
