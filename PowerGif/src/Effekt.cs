/*
 * Plain record for one lighting effect: its display name and teensyNr, how many colours it takes,
 * and which colour, parameter and audio controls to show, with their labels.
 */
using UnityEngine;

public class Effekt
{
    public string name = "";
    public int numColors = 1;
    public int teensyNr = 0;
    public string nameColor1 = "Color 1";
    public string nameColor2 = "Color 2";
    public string nameColor3 = "Color 3";
    public bool showParamA = false;
    public string nameParamA = "";
    public int param_A = 0;
    public bool showParamB = false;
    public string nameParamB = "";
    public int param_B = 0;
    public bool showParamC = false;
    public string nameParamC = "";
    public int param_C = 0;
    public bool showAudio = false;
}
