/*
 * Exercises the stone-setting engine through the Zeichnung helper for host versions 0, 1 and 2.
 * Each test writes an SVG drawing with one group per layer and creates the engine for it. It then
 * runs the same four calls as the main window's Start, reloads the file and checks circle centres,
 * layer ids or message-box captions. Places are compared through Zeichnung.Orte, which rounds to
 * three decimals and sorts the texts ordinally, so expected strings follow text order, not drawing
 * order. Handlers attached to CorelDraw before a run collect progress events and step texts, and
 * one handler cancels the run partway through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Dalralor;
using xClass;
using Xunit;

public class DalralorTests
{
    /// <summary>
    /// An open, selected 12 mm line; with the default spacing of 3 it gets stones at 0, 3, 6, 9 and
    /// 12, five in all.
    /// </summary>
    const string Linie = "<path d=\"M 0 0 L 12 0\" fill=\"none\" class=\"selected\"/>";
    /// <summary>
    /// A closed, selected 12 by 6 rectangle from y 20 to 26; its 36 mm outline at spacing 3 gets
    /// four corners, three stones inside each long side and one inside each short side, 12 in all.
    /// </summary>
    const string Rechteck = "<path d=\"M 0 20 L 12 20 L 12 26 L 0 26 Z\" class=\"selected\"/>";
    /// <summary>
    /// A closed 20 mm square with no fill attribute and no class.
    /// </summary>
    const string Quadrat = "<path d=\"M 0 0 L 20 0 L 20 20 L 0 20 Z\"/>";

    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void FoundShapes_findet_die_einfachen_Formen_der_Seite_der_aktiven_Ebene_und_der_Auswahl(int version)
    {
        // Layer A holds the selected rectangle, an unselected triangle and a selected group with a
        // circle; layer B holds a selected triangle.
        Zeichnung z = new Zeichnung(version,
            Rechteck + "<path d=\"M 20 0 L 25 0 L 25 5 Z\"/><g class=\"selected\"><circle cx=\"1\" cy=\"1\" r=\"1\"/></g>",
            "<path d=\"M 40 0 L 45 0 L 45 5 Z\" class=\"selected\"/>");
        // The counts 3, 2 and 1 show that the circle inside the group is counted in no mode, and
        // that the triangle selected on layer B is left out of mode 3.
        Assert.Equal(3, z.CorelDraw.FoundShapes(1));
        Assert.Equal(2, z.CorelDraw.FoundShapes(2));
        Assert.Equal(1, z.CorelDraw.FoundShapes(3));

        // No open document: the error is swallowed and nothing is found.
        Environment.SetEnvironmentVariable("DRAWING_FILE", z.Datei + ".fehlt");
        Assert.Equal(0, MainForm.ErstelleCorelDraw(version).FoundShapes(1));
    }

    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void Kontur_setzt_Steine_im_Abstand_auf_eine_neue_Ebene(int version)
    {
        Zeichnung z = new Zeichnung(version, Linie + Rechteck);
        // Mode 3 takes the selection, which holds both the line and the rectangle: 5 plus 12 gives
        // 17 stones.
        z.Lauf(modus: 3);
        Assert.Equal("0 0|0 20|0 23|0 26|12 0|12 20|12 23|12 26|3 0|3 20|3 26|6 0|6 20|6 26|9 0|9 20|9 26", Zeichnung.Orte(z.Steine("Strasskontur")));

        // A second run writes to Strasskontur_2 and leaves the first layer's 17 stones as they
        // were; each run closes with its own Fertig! box.
        z.Lauf(modus: 3);
        Assert.Equal(17, z.Steine("Strasskontur_2").Count);
        Assert.Equal(17, z.Steine("Strasskontur").Count);
        Assert.Equal(new[] { "Fertig!", "Fertig!" }, z.Meldungen);
    }

    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void Knick_ab_dem_Grenzwinkel_beginnt_einen_neuen_Abschnitt_mit_einem_Stein_am_Knick(int version)
    {
        // Five mm to the right, then five mm down: a 90 degree turn.
        const string knick = "<path d=\"M 0 0 L 5 0 L 5 5\" fill=\"none\"/>";
        Zeichnung spitz = new Zeichnung(version, knick);
        // A limit of 30 is below the 90 degree turn, so the corner 5 0 gets a stone and the second
        // leg starts its spacing there.
        spitz.Lauf(grenz: 30);
        Assert.Equal("0 0|3 0|5 0|5 3|5 5", Zeichnung.Orte(spitz.Steine("Strasskontur")));

        // Below the limit the spacing runs on round the corner; the end stone would touch the last one.
        Zeichnung stumpf = new Zeichnung(version, knick);
        // Measured along the path, 3 0 lies at 3 mm, 5 1 at 6 mm and 5 4 at 9 mm; the end at 10 mm
        // gets no stone.
        stumpf.Lauf(grenz: 100);
        Assert.Equal("0 0|3 0|5 1|5 4", Zeichnung.Orte(stumpf.Steine("Strasskontur")));
    }

    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void Gleichmaessige_Verteilung_teilt_den_Abschnitt_in_gleiche_Abstaende(int version)
    {
        const string linie = "<path d=\"M 0 0 L 10 0\" fill=\"none\"/>";
        Zeichnung fest = new Zeichnung(version, linie);
        // With fixed spacing the end at 10 lies only 1 mm past 9, so the line keeps four stones
        // and none at its end.
        fest.Lauf();
        Assert.Equal("0 0|3 0|6 0|9 0", Zeichnung.Orte(fest.Steine("Strasskontur")));

        Zeichnung gleich = new Zeichnung(version, linie);
        // Even spacing splits the 10 mm into three parts of 10/3, giving 3.333 and 6.667 between
        // the two ends.
        gleich.Lauf(check1: true);
        Assert.Equal("0 0|10 0|3.333 0|6.667 0", Zeichnung.Orte(gleich.Steine("Strasskontur")));

        // A section shorter than the spacing keeps it and gets its stone at the corner.
        Zeichnung kurz = new Zeichnung(version, "<path d=\"M 0 0 L 10 0 L 10 2 L 20 2\" fill=\"none\"/>");
        kurz.Lauf(check1: true);
        // The two 10 mm sections each get thirds; the 2 mm middle section has only its corner
        // stones 10 0 and 10 2.
        Assert.Equal("0 0|10 0|10 2|13.333 2|16.667 2|20 2|3.333 0|6.667 0", Zeichnung.Orte(kurz.Steine("Strasskontur")));
    }

    [Theory]
    [InlineData(0, 0), InlineData(0, 1), InlineData(0, 2), InlineData(0, 3)]
    [InlineData(1, 0), InlineData(1, 1), InlineData(1, 2), InlineData(1, 3)]
    [InlineData(2, 0), InlineData(2, 1), InlineData(2, 2), InlineData(2, 3)]
    public void Fuellmuster_setzt_Steine_nur_in_gefuellte_Formen_auf_die_Fuellebene(int version, int muster)
    {
        // Only the first square is filled, because the second has fill none.
        Zeichnung z = new Zeichnung(version, Quadrat + "<path d=\"M 30 0 L 50 0 L 50 20 L 30 20 Z\" fill=\"none\"/>");
        // Without a contour and without "Eigene Füllebene" the fill still gets its own layer; the angle
        // shifts the rows of patterns 2 and 3.
        z.Lauf(kontur: false, fuellung: true, nurGefuellte: true, muster: muster, winkel: -30, d2: 2, a2: 3);

        List<double[]> steine = z.Steine("Strassfüllung");
        Assert.True(steine.Count > 10, steine.Count + " Steine");
        // Pattern 2 shifts every other row by 0.3 of the spacing, and its first stone stands there.
        if (muster == 2)
            Assert.Equal("0.9 10|0.9 15|0.9 5", Zeichnung.Orte(steine.Where(s => s[0] < 2)));
        // Every stone lies strictly inside the first square, so the square with fill none gets
        // nothing.
        Assert.All(steine, s => Assert.True(s[0] > 0 && s[0] < 20 && s[1] > 0 && s[1] < 20, Zeichnung.Orte(new[] { s })));
        // No two stones stand within 2 mm of each other, the d2 passed to the run.
        Assert.All(steine, s => Assert.True(steine.Where(t => t != s).All(t => Math.Sqrt(Math.Pow(s[0] - t[0], 2) + Math.Pow(s[1] - t[1], 2)) > 2), Zeichnung.Orte(new[] { s })));
        // The temporary fill and text layers are gone.
        Assert.Equal(new[] { "A", "Strassfüllung" }, z.Svg.Elements().Select(g => (string)g.Attribute("id")));
    }

    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void Kleiner_Ring_bekommt_einen_Stein_in_der_Mitte_ein_schmaler_Streifen_Steine_auf_der_Mittellinie(int version)
    {
        // The contour ring of pattern 0 is two squares of 1 mm, each smaller than a stone of 2 mm.
        Zeichnung klein = new Zeichnung(version, "<path d=\"M 0 0 L 7 0 L 7 7 L 0 7 Z M 20 0 L 27 0 L 27 7 L 20 7 Z\"/>");
        klein.Lauf(kontur: false, fuellung: true, eigeneEbene: true, d2: 2, a2: 2);
        // Each 7 mm square gets exactly one stone, at its centre.
        Assert.Equal("23.5 3.5|3.5 3.5", Zeichnung.Orte(klein.Steine("Strassfüllung")));

        // Here the ring is a strip of 13 by 0.04 mm with four nodes.
        Zeichnung streifen = new Zeichnung(version, "<path d=\"M 0 0 L 20 0 L 20 7.04 L 0 7.04 Z\"/>");
        streifen.Lauf(kontur: false, fuellung: true, eigeneEbene: true, d2: 2, a2: 3);
        // Every stone sits at y 3.52, half of 7.04, and the stones are spaced 3 mm apart from x
        // 4.5 to 16.5.
        Assert.Equal("10.5 3.52|13.5 3.52|16.5 3.52|4.5 3.52|7.5 3.52", Zeichnung.Orte(streifen.Steine("Strassfüllung")));
    }

    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void Text_bekommt_Steine_ueber_seine_Kurvenkopie_und_bleibt_wie_er_war(int version)
    {
        // A closed 12 by 9 path marked as text and filled black.
        Zeichnung z = new Zeichnung(version, "<path d=\"M 0 0 L 12 0 L 12 9 L 0 9 Z\" fill=\"#000\" class=\"text\"/>");
        // The contour stays on and Eigene Füllebene is off, so the fill stones join the contour
        // layer.
        z.Lauf(fuellung: true, muster: 2);

        List<double[]> steine = z.Steine("Strasskontur");
        // The 42 mm outline at spacing 3 gives 14 stones on the edges.
        Assert.Equal(14, steine.Count(s => s[0] == 0 || s[0] == 12 || s[1] == 0 || s[1] == 9));
        // The pattern 2 fill adds 9 stones strictly inside.
        Assert.Equal(9, steine.Count(s => s[0] > 0 && s[0] < 12 && s[1] > 0 && s[1] < 9));
        // The original stays a text with its outline; AppOptimation(1) has selected it again.
        XElement original = z.Ebene("A").Elements().Single();
        Assert.Equal("M 0 0 L 12 0 L 12 9 L 0 9 Z", (string)original.Attribute("d"));
        Assert.Equal("text selected", (string)original.Attribute("class"));
        Assert.Equal(new[] { "A", "Strasskontur" }, z.Svg.Elements().Select(g => (string)g.Attribute("id")));
    }

    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void Doppelschnitt_gruppiert_jeden_Stein_mit_seinem_Duplikat_und_zaehlt_ihn_einmal(int version)
    {
        Zeichnung z = new Zeichnung(version, Linie);
        int anzSteine = 0;
        // Keeps the stone count of the last progress event before the closing Step -1 one.
        z.CorelDraw.setProgress += (s, e) => { if (e.Step != -1) anzSteine = e.AnzSteine; };
        z.Lauf(doppel: true);

        // Five groups, one for each stone of the line.
        Assert.Equal(new[] { "g", "g", "g", "g", "g" }, z.Ebene("Strasskontur").Elements().Select(e => e.Name.LocalName));
        // Each group holds two identical elements, so the stones are doubled in the file but count
        // as 5 in the progress.
        Assert.All(z.Ebene("Strasskontur").Elements(), g => Assert.Single(g.Elements().Select(c => c.ToString()).Distinct()));
        Assert.Equal(10, z.Steine("Strasskontur").Count);
        Assert.Equal(5, anzSteine);
    }

    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void Fortschritt_endet_mit_Schritt_minus_eins_und_zaehlt_Steine_und_Schritte(int version)
    {
        // A filled square and an open line, so the fill adds a third step.
        Zeichnung z = new Zeichnung(version, Quadrat + Linie);
        List<ProgressIOEventArgs> fortschritt = new List<ProgressIOEventArgs>();
        List<string> anzahl = new List<string>(), aktuell = new List<string>();
        z.CorelDraw.setProgress += (s, e) => fortschritt.Add(e);
        z.CorelDraw.globAnzahlStepsChange += (s, e) => anzahl.Add(e.Text);
        z.CorelDraw.globAktualStepChange += (s, e) => aktuell.Add(e.Text);
        z.Lauf(fuellung: true, muster: 2);

        Assert.Equal(-1, fortschritt.Last().Step);
        // The largest count reported before the closing event equals the stones written.
        Assert.Equal(z.Steine("Strasskontur").Count, fortschritt.Where(e => e.Step != -1).Max(e => e.AnzSteine));
        // Two shapes, and the closed one is filled as well.
        Assert.Equal(new[] { "3" }, anzahl);
        Assert.Equal(new[] { "1", "2", "3" }, aktuell);
    }

    [Theory]
    [InlineData(0, true), InlineData(1, true), InlineData(2, true)]
    [InlineData(0, false), InlineData(1, false), InlineData(2, false)]
    public void Abbrechen_haelt_den_Lauf_an_und_loescht_die_Steine_auf_Wunsch(int version, bool loeschen)
    {
        Zeichnung z = new Zeichnung(version, Quadrat);
        z.Antwort = loeschen ? DialogResult.Yes : DialogResult.No;
        // The run is cancelled once three stones are reported; the answer to the box that follows
        // decides whether they are removed.
        z.CorelDraw.setProgress += (s, e) => { if (e.AnzSteine == 3) z.CorelDraw.Cancel(); };
        z.Lauf(fuellung: true, eigeneEbene: true, muster: 2);

        // Only the Abbruch! box shows, with no Fertig! after it.
        Assert.Equal(new[] { "Abbruch!" }, z.Meldungen);
        if (loeschen)
            Assert.Equal("A", (string)z.Svg.Elements().Single().Attribute("id"));
        else
            Assert.Equal(3, z.Steine("Strasskontur").Count);
    }

    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void AppOptimation_aktiviert_wieder_die_vorige_Ebene_und_waehlt_die_erste_Form(int version)
    {
        // Two layers with one square each; layer A is the first.
        Zeichnung z = new Zeichnung(version, Quadrat, "<path d=\"M 30 0 L 50 0 L 50 20 L 30 20 Z\"/>");
        z.Lauf(fuellung: true, eigeneEbene: true, muster: 2);

        // The stand-in writes the active layer first.
        Assert.Equal("A", (string)z.Svg.Elements().First().Attribute("id"));
        // After the run, the first shape on layer A is selected.
        Assert.Equal("selected", (string)z.Ebene("A").Elements().First().Attribute("class"));
    }

    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void Fuellreihen_liegen_einen_halben_Reihenabstand_auseinander(int version)
    {
        // Lower than one pitch of 3 + 1 mm: the run ends, with one row half a pitch below the top.
        Zeichnung flach = new Zeichnung(version, "<path d=\"M 0 0 L 20 0 L 20 3 L 0 3 Z\"/>");
        flach.Lauf(kontur: false, fuellung: true, eigeneEbene: true, muster: 2, d2: 3, a2: 1);
        Assert.Equal(new[] { "Fertig!" }, flach.Meldungen);
        // Stones are spaced 4 mm apart, the stone size of 3 plus the gap of 1, in a single row at
        // y 1.
        Assert.Equal("1 1|13 1|17 1|5 1|9 1", Zeichnung.Orte(flach.Steine("Strassfüllung")));

        // 20 mm hold exactly five pitches of 1 + 3 mm.
        Zeichnung genau = new Zeichnung(version, Quadrat);
        genau.Lauf(kontur: false, fuellung: true, eigeneEbene: true, muster: 2, d2: 1, a2: 3);
        // Rows lie 2 mm apart, half of the 4 mm pitch, from 2 to 18.
        Assert.Equal("2 4 6 8 10 12 14 16 18", string.Join(" ", genau.Steine("Strassfüllung").Select(s => s[1]).Distinct().OrderBy(y => y)));
    }

    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void Zwei_gleiche_Formen_werden_gleich_gefuellt(int version)
    {
        Zeichnung z = new Zeichnung(version, Quadrat + "<path d=\"M 30 0 L 50 0 L 50 20 L 30 20 Z\"/>");
        // The second square is the first shifted 30 mm to the right, with the same pattern, angle
        // and sizes.
        z.Lauf(kontur: false, fuellung: true, eigeneEbene: true, muster: 3, winkel: -30, d2: 2, a2: 3);

        // Each square's rows are its own lines only, counted from its first, so both get the same stones.
        List<double[]> steine = z.Steine("Strassfüllung");
        Assert.NotEmpty(steine);
        // Shifting the right square's stones back by 30 must give exactly the left square's
        // places.
        Assert.Equal(Zeichnung.Orte(steine.Where(s => s[0] < 25)), Zeichnung.Orte(steine.Where(s => s[0] > 25).Select(s => new[] { s[0] - 30, s[1] })));
    }
}
