/*
 * Holds the effect catalogue for the two Main.Part kinds and maps between a dropdown position and
 * an effect's teensyNr. initEffekte fills one list per part by calling getEffektSettings in
 * display order, which is not teensyNr order. A list index and a teensyNr agree only for the first
 * nine entries. The getters read those lists, so initEffekte must run before any of them.
 * getEffektTeensyNr and getEffektDropdownIndex undo each other for numbers that appear in a list:
 * digital index 9 gives teensyNr 23, and teensyNr 23 gives back index 9.
 */
using System.Collections.Generic;

public static class Effekte
{
    /// <summary>
    /// Digital effects in dropdown order. Each entry's list index is its dropdown index, and its
    /// teensyNr is the effect number.
    /// </summary>
    static List<Effekt> effekteDigital = new List<Effekt>();
    /// <summary>
    /// Analog effects in dropdown order. This is a shorter set whose effect numbers run from 0 to
    /// 12.
    /// </summary>
    static List<Effekt> effekteAnalog = new List<Effekt>();

    /// <summary>
    /// Appends to both lists and nothing clears them first, so each call adds another full set
    /// after whatever is already there.
    /// </summary>
    public static void initEffekte()
    {
        // The nine sensor entries sit at indices 0 to 8, the same as their effect numbers.
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 0)); //Static
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 1)); //Sensor 1 / 2 Farben
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 2)); //Sensor 1 / 3 Farben
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 3)); //Sensor 2 / 2 Farben
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 4)); //Sensor 2 / 3 Farben
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 5)); //Sensor 3 / 2 Farben
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 6)); //Sensor 3 / 3 Farben
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 7)); //Sensor 4 / 2 Farben
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 8)); //Sensor 4 / 3 Farben
        // From here the entries follow the alphabetical order of the trailing names, not effect
        // numbers. Clock and LED-Matrix come last, which brings the digital list to 40 entries.
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 23)); //Blurry
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 25)); //Burning
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 14)); //Color Change
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 35)); //Confetti
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 22)); //Crossfader
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 24)); //Disco
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 26)); //Drops
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 32)); //Fireworx
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 16)); //Flicker
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 20)); //Flow
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 9)); //Follower
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 11)); //Gradient 2 Farben
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 12)); //Gradient 3 Farben
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 27)); //Grime
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 37)); //Juggle
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 21)); //Las Vegas
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 13)); //Meteors
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 10)); //Pulse
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 28)); //RainPOW
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 29)); //RainPowComet
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 30)); //RainPowFlow
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 34)); //RainPowGlitter
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 31)); //Robotron
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 33)); //Sine
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 36)); //Sinelon
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 15)); //Spectrum
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 19)); //Traffic
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 18)); //Twinkle
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 17)); //Wipeout
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 38)); //Clock
        effekteDigital.Add(getEffektSettings(Main.Part.DIGITAL, 39)); //LED-Matrix

        // After the shared 0–8 sensor entries, the analog list holds Color Change, Flicker, Pulse
        // and Spectrum, which are analog numbers 10, 12, 9 and 11, for 13 entries in all.
        effekteAnalog.Add(getEffektSettings(Main.Part.ANALOG, 0)); //Static
        effekteAnalog.Add(getEffektSettings(Main.Part.ANALOG, 1)); //Sensor 1 / 2 Farben
        effekteAnalog.Add(getEffektSettings(Main.Part.ANALOG, 2)); //Sensor 1 / 3 Farben
        effekteAnalog.Add(getEffektSettings(Main.Part.ANALOG, 3)); //Sensor 2 / 2 Farben
        effekteAnalog.Add(getEffektSettings(Main.Part.ANALOG, 4)); //Sensor 2 / 3 Farben
        effekteAnalog.Add(getEffektSettings(Main.Part.ANALOG, 5)); //Sensor 3 / 2 Farben
        effekteAnalog.Add(getEffektSettings(Main.Part.ANALOG, 6)); //Sensor 3 / 3 Farben
        effekteAnalog.Add(getEffektSettings(Main.Part.ANALOG, 7)); //Sensor 4 / 2 Farben
        effekteAnalog.Add(getEffektSettings(Main.Part.ANALOG, 8)); //Sensor 4 / 3 Farben
        effekteAnalog.Add(getEffektSettings(Main.Part.ANALOG, 10)); //Color Change
        effekteAnalog.Add(getEffektSettings(Main.Part.ANALOG, 12)); //Flicker
        effekteAnalog.Add(getEffektSettings(Main.Part.ANALOG, 9)); //Pulse
        effekteAnalog.Add(getEffektSettings(Main.Part.ANALOG, 11)); //Spectrum
    }

    /// <summary>
    /// Indexes the part's list directly, so an index outside 0 to Count−1 throws
    /// ArgumentOutOfRangeException. "NOT FOUND" is returned only when part is neither ANALOG nor
    /// DIGITAL.
    /// </summary>
    public static string getEffektname(Main.Part part, int dropdownIndex)
    {
        string tempName = "NOT FOUND";
        if (part == Main.Part.ANALOG) tempName = effekteAnalog[dropdownIndex].name;
        if (part == Main.Part.DIGITAL) tempName = effekteDigital[dropdownIndex].name;
        return tempName;
    }
    /// <summary>
    /// Turns a dropdown index into the effect number stored at that entry; for example, analog
    /// index 11 gives 9 (Pulse). The same index range applies as in getEffektname, and a part that
    /// matches neither value returns 0.
    /// </summary>
    public static int getEffektTeensyNr(Main.Part part, int dropdownIndex)
    {
        int tempTeensyNr = 0;
        if (part == Main.Part.ANALOG) tempTeensyNr = effekteAnalog[dropdownIndex].teensyNr;
        if (part == Main.Part.DIGITAL) tempTeensyNr = effekteDigital[dropdownIndex].teensyNr;
        return tempTeensyNr;
    }

    /// <summary>
    /// Searches linearly for the first entry whose teensyNr matches and returns its index; digital
    /// 15 (Spectrum) stops at index 34. A number that isn't in the list, such as 13 for ANALOG,
    /// falls back to 0, the Static entry, so a miss looks the same as Static.
    /// </summary>
    public static int getEffektDropdownIndex(Main.Part part, int teensyNr)
    {
        int tempDropdownIndex = 0;
        if (part == Main.Part.ANALOG)
            for (int i = 0; i < effekteAnalog.Count; i++)
                if (effekteAnalog[i].teensyNr == teensyNr) { tempDropdownIndex = i; break; }
        if (part == Main.Part.DIGITAL)
            for (int i = 0; i < effekteDigital.Count; i++)
                if (effekteDigital[i].teensyNr == teensyNr) { tempDropdownIndex = i; break; }
        return tempDropdownIndex;
    }

    /// <summary>
    /// Any part other than ANALOG gets the digital count, not just DIGITAL.
    /// </summary>
    public static int getEffektCount(Main.Part part)
    {
        if (part == Main.Part.ANALOG) return effekteAnalog.Count;
        return effekteDigital.Count;
    }

    /// <summary>
    /// Builds a fresh Effekt for one effect number, setting only the fields that effect uses; the
    /// rest keep Effekt's defaults. Above 8 the same nr means a different effect per part: 9 is
    /// Pulse for ANALOG but Follower for DIGITAL. An nr with no matching branch still returns an
    /// object, with an empty name.
    /// </summary>
    public static Effekt getEffektSettings(Main.Part part, int nr)
    {
        Effekt g = new Effekt();

        if (part == Main.Part.ANALOG)
        {
            // Each branch tests a different nr, so at most one matches. numColors is 1 to 3 for
            // effects with chosen colours, and 0 where nameColor1 only labels rainbow or random
            // colours.
            if (nr == 0) { g.name = "Static"; g.numColors = 1; g.nameColor1 = "Effect color"; g.showAudio = true; }
            if (nr == 1) { g.name = "Sensor 1 / 2 Farben"; g.numColors = 2; g.nameColor1 = "Color below threshold"; g.nameColor2 = "Color above threshold"; g.showAudio = true; }
            if (nr == 2) { g.name = "Sensor 1 / 3 Farben"; g.numColors = 3; g.nameColor1 = "Color below threshold 1"; g.nameColor2 = "Color between thresholds"; g.nameColor3 = "Color above threshold 2"; g.showAudio = true; }
            if (nr == 3) { g.name = "Sensor 2 / 2 Farben"; g.numColors = 2; g.nameColor1 = "Color below threshold"; g.nameColor2 = "Color above threshold"; g.showAudio = true; }
            if (nr == 4) { g.name = "Sensor 2 / 3 Farben"; g.numColors = 3; g.nameColor1 = "Color below threshold 1"; g.nameColor2 = "Color between thresholds"; g.nameColor3 = "Color above threshold 2"; g.showAudio = true; }
            if (nr == 5) { g.name = "Sensor 3 / 2 Farben"; g.numColors = 2; g.nameColor1 = "Color below threshold"; g.nameColor2 = "Color above threshold"; g.showAudio = true; }
            if (nr == 6) { g.name = "Sensor 3 / 3 Farben"; g.numColors = 3; g.nameColor1 = "Color below threshold 1"; g.nameColor2 = "Color between thresholds"; g.nameColor3 = "Color above threshold 2"; g.showAudio = true; }
            if (nr == 7) { g.name = "Sensor 4 / 2 Farben"; g.numColors = 2; g.nameColor1 = "Color below threshold"; g.nameColor2 = "Color above threshold"; g.showAudio = true; }
            if (nr == 8) { g.name = "Sensor 4 / 3 Farben"; g.numColors = 3; g.nameColor1 = "Color below threshold 1"; g.nameColor2 = "Color between thresholds"; g.nameColor3 = "Color above threshold 2"; g.showAudio = true; }
            if (nr == 9) { g.name = "Pulse"; g.numColors = 1; g.nameColor1 = "Effect color"; g.showParamA = true; g.nameParamA = "Speed"; g.showAudio = true; }
            if (nr == 10) { g.name = "Color Change"; g.numColors = 2; g.nameColor1 = "First color"; g.nameColor2 = "Second color"; g.showParamA = true; g.nameParamA = "Speed"; g.showAudio = true; }
            if (nr == 11) { g.name = "Spectrum"; g.numColors = 0; g.nameColor1 = "Rainbow colors"; g.showParamA = true; g.nameParamA = "Speed"; g.showAudio = true; }
            // Unlike digital Flicker (16), the analog Flicker leaves showAudio false.
            if (nr == 12) { g.name = "Flicker"; g.numColors = 2; g.nameColor1 = "On color"; g.nameColor2 = "Off color"; g.showParamA = true; g.nameParamA = "Speed"; }
        }
        if (part == Main.Part.DIGITAL)
        {
            // Digital numbers 0–8 repeat the analog sensor definitions exactly; from 9 on the two
            // parts differ.
            if (nr == 0) { g.name = "Static"; g.numColors = 1; g.nameColor1 = "Effect color"; g.showAudio = true; }
            if (nr == 1) { g.name = "Sensor 1 / 2 Farben"; g.numColors = 2; g.nameColor1 = "Color below threshold"; g.nameColor2 = "Color above threshold"; g.showAudio = true; }
            if (nr == 2) { g.name = "Sensor 1 / 3 Farben"; g.numColors = 3; g.nameColor1 = "Color below threshold 1"; g.nameColor2 = "Color between thresholds"; g.nameColor3 = "Color above threshold 2"; g.showAudio = true; }
            if (nr == 3) { g.name = "Sensor 2 / 2 Farben"; g.numColors = 2; g.nameColor1 = "Color below threshold"; g.nameColor2 = "Color above threshold"; g.showAudio = true; }
            if (nr == 4) { g.name = "Sensor 2 / 3 Farben"; g.numColors = 3; g.nameColor1 = "Color below threshold 1"; g.nameColor2 = "Color between thresholds"; g.nameColor3 = "Color above threshold 2"; g.showAudio = true; }
            if (nr == 5) { g.name = "Sensor 3 / 2 Farben"; g.numColors = 2; g.nameColor1 = "Color below threshold"; g.nameColor2 = "Color above threshold"; g.showAudio = true; }
            if (nr == 6) { g.name = "Sensor 3 / 3 Farben"; g.numColors = 3; g.nameColor1 = "Color below threshold 1"; g.nameColor2 = "Color between thresholds"; g.nameColor3 = "Color above threshold 2"; g.showAudio = true; }
            if (nr == 7) { g.name = "Sensor 4 / 2 Farben"; g.numColors = 2; g.nameColor1 = "Color below threshold"; g.nameColor2 = "Color above threshold"; g.showAudio = true; }
            if (nr == 8) { g.name = "Sensor 4 / 3 Farben"; g.numColors = 3; g.nameColor1 = "Color below threshold 1"; g.nameColor2 = "Color between thresholds"; g.nameColor3 = "Color above threshold 2"; g.showAudio = true; }
            if (nr == 9) { g.name = "Follower"; g.numColors = 1; g.nameColor1 = "Effect color"; g.showParamA = true; g.nameParamA = "Speed"; }
            if (nr == 10) { g.name = "Pulse"; g.numColors = 1; g.nameColor1 = "Effect color"; g.showParamA = true; g.nameParamA = "Speed"; g.showAudio = true; }
            if (nr == 11) { g.name = "Gradient 2 Colors"; g.numColors = 2; g.nameColor1 = "Start color"; g.nameColor2 = "End color"; g.showAudio = true; }
            if (nr == 12) { g.name = "Gradient 3 Colors"; g.numColors = 3; g.nameColor1 = "Start color"; g.nameColor2 = "Center color"; g.nameColor3 = "End color"; g.showAudio = true; }
            if (nr == 13) { g.name = "Meteors"; g.numColors = 1; g.nameColor1 = "Effect color"; g.showParamA = true; g.nameParamA = "Speed"; }
            if (nr == 14) { g.name = "Color Change"; g.numColors = 2; g.nameColor1 = "First color"; g.nameColor2 = "Second color"; g.showParamA = true; g.nameParamA = "Speed"; g.showAudio = true; }
            if (nr == 15) { g.name = "Spectrum"; g.numColors = 0; g.nameColor1 = "Rainbow colors"; g.showParamA = true; g.nameParamA = "Speed"; g.showAudio = true; }
            if (nr == 16) { g.name = "Flicker"; g.numColors = 2; g.nameColor1 = "On color"; g.nameColor2 = "Off color"; g.showParamA = true; g.nameParamA = "Speed"; g.showAudio = true; }
            if (nr == 17) { g.name = "Wipeout"; g.numColors = 2; g.nameColor1 = "First color"; g.nameColor2 = "Second color"; g.showParamA = true; g.nameParamA = "Speed"; }
            if (nr == 18) { g.name = "Twinkle"; g.numColors = 1; g.nameColor1 = "Effect color"; g.showParamA = true; g.nameParamA = "Speed"; }
            if (nr == 19) { g.name = "Traffic"; g.numColors = 1; g.nameColor1 = "Effect color"; g.showParamA = true; g.nameParamA = "Speed"; g.showAudio = true; }
            if (nr == 20) { g.name = "Flow"; g.numColors = 2; g.nameColor1 = "Flowing color"; g.nameColor2 = "Background color"; g.showParamA = true; g.nameParamA = "Speed"; g.showAudio = true; }
            if (nr == 21) { g.name = "Las Vegas"; g.numColors = 2; g.nameColor1 = "Moving Lights color"; g.nameColor2 = "Background color"; g.showParamA = true; g.nameParamA = "Speed"; }
            if (nr == 22) { g.name = "Crossfader"; g.numColors = 0; g.nameColor1 = "Random Colors"; g.showParamA = true; g.nameParamA = "Speed"; g.showAudio = true; }
            if (nr == 23) { g.name = "Blurry"; g.numColors = 0; g.nameColor1 = "Random Colors"; g.showAudio = true; }
            if (nr == 24) { g.name = "Disco"; g.numColors = 0; g.nameColor1 = "Random Colors"; g.showParamA = true; g.nameParamA = "Speed"; g.showAudio = true; }
            if (nr == 25) { g.name = "Burning"; g.numColors = 1; g.nameColor1 = "Effect color"; g.showParamA = true; g.nameParamA = "Speed"; g.showAudio = true; }
            if (nr == 26) { g.name = "Drops"; g.numColors = 1; g.nameColor1 = "Effect color"; g.showParamA = true; g.nameParamA = "Speed"; }
            if (nr == 27) { g.name = "Grime"; g.numColors = 1; g.nameColor1 = "Effect color"; g.showParamA = true; g.nameParamA = "Speed"; g.showAudio = true; }
            if (nr == 28) { g.name = "RainPOW"; g.numColors = 0; g.nameColor1 = "Rainbow colors"; g.showParamA = true; g.nameParamA = "Speed"; g.showAudio = true; }
            if (nr == 29) { g.name = "RainPOW Comet"; g.numColors = 0; g.nameColor1 = "Rainbow colors"; g.showParamA = true; g.nameParamA = "Speed"; g.showAudio = true; }
            if (nr == 30) { g.name = "RainPOW Flow"; g.numColors = 0; g.nameColor1 = "Rainbow colors"; g.showParamA = true; g.nameParamA = "Speed"; g.showAudio = true; }
            if (nr == 31) { g.name = "Robotron"; g.numColors = 1; g.nameColor1 = "Effect color"; g.showParamA = true; g.nameParamA = "Speed"; }
            if (nr == 32) { g.name = "Fireworx"; g.numColors = 0; g.nameColor1 = "Random Colors"; g.showParamA = true; g.nameParamA = "Speed"; }
            if (nr == 33) { g.name = "Sine"; g.numColors = 0; g.nameColor1 = "Random Colors"; g.showParamA = true; g.nameParamA = "Speed"; }
            if (nr == 34) { g.name = "RainPOW Glitter"; g.numColors = 0; g.nameColor1 = "Rainbow Colors"; g.showParamA = true; g.nameParamA = "Speed"; g.showAudio = true; }
            if (nr == 35) { g.name = "Confetti"; g.numColors = 0; g.nameColor1 = "Random Colors"; g.showParamA = true; g.nameParamA = "Speed"; }
            if (nr == 36) { g.name = "Sinelon"; g.numColors = 0; g.nameColor1 = "Rainbow Colors"; g.showParamA = true; g.nameParamA = "Speed"; }
            if (nr == 37) { g.name = "Juggle"; g.numColors = 0; g.nameColor1 = "Random Colors"; g.showParamA = true; g.nameParamA = "Speed"; }
            // Clock and LED-Matrix are the only digital entries that set neither showParamA nor
            // showAudio.
            if (nr == 38) { g.name = "Clock"; g.numColors = 2; g.nameColor1 = "Hour Color"; g.nameColor2 = "Minute Color"; }
            // This is the only entry with numColors -1. It sets no colour names, so all three keep
            // their "Color n" defaults.
            if (nr == 39) { g.name = "LED-Matrix"; g.numColors = -1; }
        }
        // Set after the branches, so teensyNr equals nr even when no branch matched.
        g.teensyNr = nr;

        return g;
    }
}
