/*
 * Drives the main window directly. Each test first creates a Zeichnung, which writes the drawing
 * and points DRAWING_FILE at it before MainForm is built. Alle and Finde then locate the controls
 * by their captions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Dalralor;
using Xunit;

public class FensterTests
{
    static IEnumerable<Control> Alle(Control c)
    {
        // Walks the whole control tree depth-first, each child before its own descendants.
        return c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(Alle(k)));
    }

    static T Finde<T>(Form fenster, string text) where T : Control
    {
        // Single throws when no control of that type has the text, or when several do.
        return Alle(fenster).OfType<T>().Single(k => k.Text == text);
    }

    [Fact]
    public void Start_setzt_die_Steine_und_meldet_wenn_keine_Objekte_gefunden_werden()
    {
        Zeichnung z = new Zeichnung(0, "<path d=\"M 0 0 L 12 0\" fill=\"none\"/>");
        using (MainForm fenster = new MainForm())
        {
            fenster.Show();
            // Nothing is selected, and the selection is the default.
            z.Beantworte(Finde<Button>(fenster, "Start").PerformClick);
            Assert.Equal(new[] { "Dalralor" }, z.Meldungen);
            Assert.Null(z.Ebene("Strasskontur"));

            Finde<RadioButton>(fenster, "Alle Ebenen der Seite").Checked = true;
            z.Beantworte(Finde<Button>(fenster, "Start").PerformClick);
            Assert.Equal("Fertig!", z.Meldungen.Last());
            // The window's settings space the stones 4 mm apart, unlike Lauf's defaults.
            Assert.Equal("0 0|12 0|4 0|8 0", Zeichnung.Orte(z.Steine("Strasskontur")));
            // Every stone on the layer has radius 1.5.
            Assert.All(z.Ebene("Strasskontur").Elements(), c => Assert.Equal(1.5, Zeichnung.Zahl(c, "r")));
        }
    }

    [Fact]
    public void Ohne_Kontur_bleibt_die_eigene_Fuellebene_an()
    {
        new Zeichnung(0);
        using (MainForm fenster = new MainForm())
        {
            CheckBox eigeneEbene = Finde<CheckBox>(fenster, "Eigene Füllebene");
            Finde<CheckBox>(fenster, "Kontur").Checked = false;
            Assert.True(eigeneEbene.Checked);
            // Turning Kontur off checks Eigene Füllebene and locks it, so the fill always gets a
            // layer of its own.
            Assert.False(eigeneEbene.Enabled);
        }
    }
}
