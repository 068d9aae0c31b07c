/*
 * Holds a local copy of a serial LED and fan controller's settings and exchanges them with the
 * device. The settings cover four digital and four analog LED stripes, four PWM fan outputs and
 * four NTC sensors. Start launches two coroutines. One tries each COM port in turn, opens it and
 * sends a "#RPW2" handshake. The other asks for sensor readings once a second while connected.
 * Update handles one received line per frame: an 'R' line is parsed by Init to fill every setting
 * array and mark the device connected, and a 'J' line refreshes the sensor readings. The UI's
 * getters and setters change only the local arrays. The Send methods then encode those arrays into
 * short '#'-prefixed byte frames, which are written only while connected.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

/// <summary>
/// Needs a Main and a UnitySerialPort component on the same GameObject, because Start fetches both
/// with GetComponent and every coroutine and Send method uses them.
/// </summary>
public class RainPOW : MonoBehaviour
{
    static public int MIN_FAN_SPEED = 0;
    static public int MAX_FAN_SPEED = 10;
    static public int MAX_NUM_LEDS = 768; // 4 stripes * 192 leds

    /// <summary>
    /// Used for status text, the messageDump log, the NTC display names in GetPwmModusName, and
    /// UpdateNtcAktuell after each 'J' reply.
    /// </summary>
    Main main;

    /// <summary>
    /// Text lines waiting to be written; SendNextSerialMessage removes and sends at most one per
    /// frame, oldest first, and only while connected.
    /// </summary>
    private List<string> serialCmdQueue = new List<string> { };

    /// <summary>
    /// Filled by OnDataReceived and drained by Update one entry per frame, so a burst of replies is
    /// handled over several frames in arrival order.
    /// </summary>
    private List<string> serialReceivedData = new List<string> { };

    /// <summary>
    /// Set from Init's result when an 'R' reply arrives and cleared by SearchForRainPow when the
    /// port is found closed. Every binary Send method checks it, so changes made while disconnected
    /// stay in the local arrays until sent again.
    /// </summary>
    public bool rainpowConnected = false;

    private UnitySerialPort serialPort;
    /// <summary>
    /// Position in serialPort.comPorts of the next port to try. It is not reset when a connection
    /// drops, so the search resumes after the last port tried.
    /// </summary>
    private int comPortCurrent;
    /// <summary>
    /// Ordered to match the WS2812_* codes 0 to 5, so GetRgbOrderName can index it directly with a
    /// stored order code.
    /// </summary>
    private string[] RGB_ORDER_NAMES = {"RGB", "RBG", "GRB", "GBR", "BRG", "BGR"};

    /// <summary>
    /// Latest sensor readings taken from fields 1 to 4 of a 'J' reply in Update; they stay 0 until
    /// the first reply arrives.
    /// </summary>
    private int ntc_1_value = 0;
    private int ntc_2_value = 0;
    private int ntc_3_value = 0;
    private int ntc_4_value = 0;

    private int rpm_1_value = 0;
    private int rpm_2_value = 0;
    private int rpm_3_value = 0;
    private int rpm_4_value = 0;

    /// <summary>
    /// Taken from field 1 of the 'R' reply. SearchForRainPow shows it divided by 100, so 123 is
    /// displayed as "Firmware v1.23".
    /// </summary>
    public int rpw2_version = 0;

    /// <summary>
    /// Order codes stored in dig_rgb_order, sent as the last byte of a digital stripe frame, and
    /// used as indexes into RGB_ORDER_NAMES.
    /// </summary>
    static int WS2812_RGB = 0;
    static int WS2812_RBG = 1;
    static int WS2812_GRB = 2;
    static int WS2812_GBR = 3;
    static int WS2812_BRG = 4;
    static int WS2812_BGR = 5;

    public static int LED_MUSIC_MARKER = 200;
    public static int LED_RAW_PIXEL_MARKER = 201;
    /// <summary>
    /// SetStripeActive sends this as the value byte of an 'E' frame to switch a stripe off; it
    /// sends 0 to switch the stripe back on.
    /// </summary>
    public static int LED_QUICK_OFF_MARKER = 202;
    /// <summary>
    /// Slots in the four-element fan arrays pwm_mode_nr and pwm_speed_1/2/3; fan numbers 1 to 4 map
    /// to 0 to 3.
    /// </summary>
    private int PWM_1_IDX = 0;
    private int PWM_2_IDX = 1;
    private int PWM_3_IDX = 2;
    private int PWM_4_IDX = 3;

    /// <summary>
    /// Mode code per fan. Codes 1 to 8 pick a sensor and threshold count, and any other code is
    /// shown as constant speed (see GetPwmModusName).
    /// </summary>
    private int[] pwm_mode_nr = new int[4];

    /// <summary>
    /// Three speed levels per fan, one array per level, indexed by PWM_x_IDX. Each starts at 5
    /// until an 'R' reply overwrites it.
    /// </summary>
    private int[] pwm_speed_1 = { 5, 5, 5, 5 };
    private int[] pwm_speed_2 = { 5, 5, 5, 5 };
    private int[] pwm_speed_3 = { 5, 5, 5, 5 };

    /// <summary>
    /// Digital stripes use slots 0 to 3 and analog stripes slots 4 to 7 of the eight-element
    /// arrays. One index therefore selects the same stripe across the colour, effect, parameter and
    /// active arrays.
    /// </summary>
    private int DIG_1_IDX = 0;
    private int DIG_2_IDX = 1;
    private int DIG_3_IDX = 2;
    private int DIG_4_IDX = 3;

    private int ANA_1_IDX = 4;
    private int ANA_2_IDX = 5;
    private int ANA_3_IDX = 6;
    private int ANA_4_IDX = 7;

    /// <summary>
    /// Three colours per stripe, each split into separate R, G and B arrays. The values are sent as
    /// single bytes and divided by 255 in GetColorFor, so the usable range is 0 to 255.
    /// </summary>
    private int[] color_1_R = new int[8];
    private int[] color_1_G = new int[8];
    private int[] color_1_B = new int[8];

    private int[] color_2_R = new int[8];
    private int[] color_2_G = new int[8];
    private int[] color_2_B = new int[8];

    private int[] color_3_R = new int[8];
    private int[] color_3_G = new int[8];
    private int[] color_3_B = new int[8];

    /// <summary>
    /// Digital stripes only, so these arrays have four elements and are indexed by DIG_x_IDX. The
    /// LED count is sent as two bytes, low byte first.
    /// </summary>
    private int[] dig_led_count = new int[4];
    private int[] dig_rgb_order = { WS2812_GRB, WS2812_GRB, WS2812_GRB, WS2812_GRB };

    /// <summary>
    /// Effect number and its three parameters per stripe, indexed like the colour arrays (digital 0
    /// to 3, analog 4 to 7).
    /// </summary>
    private int[] effekt_nr = new int[8];

    private int[] eff_param_A = new int[8];
    private int[] eff_param_B = new int[8];
    private int[] eff_param_C = new int[8];
    
    /// <summary>
    /// Slots in the four-element sensor arrays; sensor numbers 1 to 4 map to 0 to 3.
    /// </summary>
    private int NTC_1_IDX = 0;
    private int NTC_2_IDX = 1;
    private int NTC_3_IDX = 2;
    private int NTC_4_IDX = 3;

    private int[] ntc_param_A = new int[4];
    private int[] ntc_param_B = new int[4];
    /// <summary>
    /// Stored with a +128 bias so that a signed offset fits an unsigned byte on the wire;
    /// GetNtcOffset and SetNtcOffset convert to and from the signed value.
    /// </summary>
    private int[] ntc_offset = new int[4];

    /// <summary>
    /// Local record of which stripes are switched on, with the same eight-slot indexing.
    /// SetStripeActive sets it either way, and SendLedDataStrip sets it to true.
    /// </summary>
    private bool[] stripeIsActive = { true, true, true, true, true, true, true, true };

    /// <summary>
    /// The components are fetched before the coroutines start because both coroutines dereference
    /// main and serialPort.
    /// </summary>
    public void Start()
    {
        main = GetComponent<Main>();
        serialPort = GetComponent<UnitySerialPort>();
        StartCoroutine(SearchForRainPow());
        StartCoroutine(RequestNtcRpmValues());
    }

    /// <summary>
    /// Parses the ';'-separated 'R' reply into every setting array, reading fields in a fixed order
    /// with one running index. Field 0 is the 'R' tag and is skipped. Fields 1 to 141 are read in
    /// order, and field 142 must start with '#'. A missing field throws IndexOutOfRangeException,
    /// and a non-numeric field makes int.Parse throw. Either exception leaves the arrays partly
    /// updated and leaves rainpowConnected unchanged in Update.
    /// </summary>
    public bool Init(string configData)
    {
		
        Debug.Log(configData);

        // Splitting on ';' gives sa[0] = "R..." tag, then the values, then the end token.
        string[] sa = configData.Split(';');

        // Each read below post-increments this index, so the order of the statements is the wire
        // order; moving or adding one line shifts every field after it.
        int nextDataIdx = 1;

        rpw2_version = int.Parse(sa[nextDataIdx++]);

        // Four fan mode codes, fans 1 to 4.
        pwm_mode_nr[PWM_1_IDX] = int.Parse(sa[nextDataIdx++]);
        pwm_mode_nr[PWM_2_IDX] = int.Parse(sa[nextDataIdx++]);
        pwm_mode_nr[PWM_3_IDX] = int.Parse(sa[nextDataIdx++]);
        pwm_mode_nr[PWM_4_IDX] = int.Parse(sa[nextDataIdx++]);

        // The analog stripes' colours come first on the wire, even though analog stripes use the
        // higher array slots 4 to 7. Each stripe takes nine fields: colour 1, colour 2 and colour
        // 3, each as R, G, B.
        color_1_R[ANA_1_IDX] = int.Parse(sa[nextDataIdx++]);
        color_1_G[ANA_1_IDX] = int.Parse(sa[nextDataIdx++]);
        color_1_B[ANA_1_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_R[ANA_1_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_G[ANA_1_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_B[ANA_1_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_R[ANA_1_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_G[ANA_1_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_B[ANA_1_IDX] = int.Parse(sa[nextDataIdx++]);
        

        color_1_R[ANA_2_IDX] = int.Parse(sa[nextDataIdx++]);
        color_1_G[ANA_2_IDX] = int.Parse(sa[nextDataIdx++]);
        color_1_B[ANA_2_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_R[ANA_2_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_G[ANA_2_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_B[ANA_2_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_R[ANA_2_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_G[ANA_2_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_B[ANA_2_IDX] = int.Parse(sa[nextDataIdx++]);

        color_1_R[ANA_3_IDX] = int.Parse(sa[nextDataIdx++]);
        color_1_G[ANA_3_IDX] = int.Parse(sa[nextDataIdx++]);
        color_1_B[ANA_3_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_R[ANA_3_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_G[ANA_3_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_B[ANA_3_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_R[ANA_3_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_G[ANA_3_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_B[ANA_3_IDX] = int.Parse(sa[nextDataIdx++]);

        color_1_R[ANA_4_IDX] = int.Parse(sa[nextDataIdx++]);
        color_1_G[ANA_4_IDX] = int.Parse(sa[nextDataIdx++]);
        color_1_B[ANA_4_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_R[ANA_4_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_G[ANA_4_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_B[ANA_4_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_R[ANA_4_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_G[ANA_4_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_B[ANA_4_IDX] = int.Parse(sa[nextDataIdx++]);

        // Then the four digital stripes' colours, nine fields each, in the same colour and channel
        // order.
        color_1_R[DIG_1_IDX] = int.Parse(sa[nextDataIdx++]);
        color_1_G[DIG_1_IDX] = int.Parse(sa[nextDataIdx++]);
        color_1_B[DIG_1_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_R[DIG_1_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_G[DIG_1_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_B[DIG_1_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_R[DIG_1_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_G[DIG_1_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_B[DIG_1_IDX] = int.Parse(sa[nextDataIdx++]);

        color_1_R[DIG_2_IDX] = int.Parse(sa[nextDataIdx++]);
        color_1_G[DIG_2_IDX] = int.Parse(sa[nextDataIdx++]);
        color_1_B[DIG_2_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_R[DIG_2_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_G[DIG_2_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_B[DIG_2_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_R[DIG_2_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_G[DIG_2_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_B[DIG_2_IDX] = int.Parse(sa[nextDataIdx++]);

        color_1_R[DIG_3_IDX] = int.Parse(sa[nextDataIdx++]);
        color_1_G[DIG_3_IDX] = int.Parse(sa[nextDataIdx++]);
        color_1_B[DIG_3_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_R[DIG_3_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_G[DIG_3_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_B[DIG_3_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_R[DIG_3_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_G[DIG_3_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_B[DIG_3_IDX] = int.Parse(sa[nextDataIdx++]);

        color_1_R[DIG_4_IDX] = int.Parse(sa[nextDataIdx++]);
        color_1_G[DIG_4_IDX] = int.Parse(sa[nextDataIdx++]);
        color_1_B[DIG_4_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_R[DIG_4_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_G[DIG_4_IDX] = int.Parse(sa[nextDataIdx++]);
        color_2_B[DIG_4_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_R[DIG_4_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_G[DIG_4_IDX] = int.Parse(sa[nextDataIdx++]);
        color_3_B[DIG_4_IDX] = int.Parse(sa[nextDataIdx++]);

        // Each digital stripe then has six fields: LED count, RGB order code, effect number and
        // parameters A, B and C.
        dig_led_count[DIG_1_IDX] = int.Parse(sa[nextDataIdx++]);
        dig_rgb_order[DIG_1_IDX] = int.Parse(sa[nextDataIdx++]);
        effekt_nr[DIG_1_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_A[DIG_1_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_B[DIG_1_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_C[DIG_1_IDX] = int.Parse(sa[nextDataIdx++]);
        // Any parameter C above 100 is replaced by 50. For example, 150 becomes 50, while 100 and
        // any lower value, negatives included, are kept.
        if (eff_param_C[DIG_1_IDX] > 100)
        {
            eff_param_C[DIG_1_IDX] = 50;
        }
        

        dig_led_count[DIG_2_IDX] = int.Parse(sa[nextDataIdx++]);
        dig_rgb_order[DIG_2_IDX] = int.Parse(sa[nextDataIdx++]);
        effekt_nr[DIG_2_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_A[DIG_2_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_B[DIG_2_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_C[DIG_2_IDX] = int.Parse(sa[nextDataIdx++]);
        if (eff_param_C[DIG_2_IDX] > 100)
        {
            eff_param_C[DIG_2_IDX] = 50;
        }
        

        dig_led_count[DIG_3_IDX] = int.Parse(sa[nextDataIdx++]);
        dig_rgb_order[DIG_3_IDX] = int.Parse(sa[nextDataIdx++]);
        effekt_nr[DIG_3_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_A[DIG_3_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_B[DIG_3_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_C[DIG_3_IDX] = int.Parse(sa[nextDataIdx++]);
        if (eff_param_C[DIG_3_IDX] > 100)
        {
            eff_param_C[DIG_3_IDX] = 50;
        }
        

        dig_led_count[DIG_4_IDX] = int.Parse(sa[nextDataIdx++]);
        dig_rgb_order[DIG_4_IDX] = int.Parse(sa[nextDataIdx++]);
        effekt_nr[DIG_4_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_A[DIG_4_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_B[DIG_4_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_C[DIG_4_IDX] = int.Parse(sa[nextDataIdx++]);
        if (eff_param_C[DIG_4_IDX] > 100)
        {
            eff_param_C[DIG_4_IDX] = 50;
        }

        // Analog stripes have four fields each (effect and A, B, C), with no LED count, no order
        // code and no clamp on C.
        effekt_nr[ANA_1_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_A[ANA_1_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_B[ANA_1_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_C[ANA_1_IDX] = int.Parse(sa[nextDataIdx++]);
        effekt_nr[ANA_2_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_A[ANA_2_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_B[ANA_2_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_C[ANA_2_IDX] = int.Parse(sa[nextDataIdx++]);
        effekt_nr[ANA_3_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_A[ANA_3_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_B[ANA_3_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_C[ANA_3_IDX] = int.Parse(sa[nextDataIdx++]);
        effekt_nr[ANA_4_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_A[ANA_4_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_B[ANA_4_IDX] = int.Parse(sa[nextDataIdx++]);
        eff_param_C[ANA_4_IDX] = int.Parse(sa[nextDataIdx++]);

        // Two parameters per sensor, sensor 1 to 4, A before B.
        ntc_param_A[NTC_1_IDX] = int.Parse(sa[nextDataIdx++]);
        ntc_param_B[NTC_1_IDX] = int.Parse(sa[nextDataIdx++]);
        ntc_param_A[NTC_2_IDX] = int.Parse(sa[nextDataIdx++]);
        ntc_param_B[NTC_2_IDX] = int.Parse(sa[nextDataIdx++]);
        ntc_param_A[NTC_3_IDX] = int.Parse(sa[nextDataIdx++]);
        ntc_param_B[NTC_3_IDX] = int.Parse(sa[nextDataIdx++]);
        ntc_param_A[NTC_4_IDX] = int.Parse(sa[nextDataIdx++]);
        ntc_param_B[NTC_4_IDX] = int.Parse(sa[nextDataIdx++]);

        // Three speed levels per fan, grouped by fan: fan 1's levels 1, 2, 3, then fan 2's, and so
        // on.
        pwm_speed_1[PWM_1_IDX] = int.Parse(sa[nextDataIdx++]);
        pwm_speed_2[PWM_1_IDX] = int.Parse(sa[nextDataIdx++]);
        pwm_speed_3[PWM_1_IDX] = int.Parse(sa[nextDataIdx++]);

        pwm_speed_1[PWM_2_IDX] = int.Parse(sa[nextDataIdx++]);
        pwm_speed_2[PWM_2_IDX] = int.Parse(sa[nextDataIdx++]);
        pwm_speed_3[PWM_2_IDX] = int.Parse(sa[nextDataIdx++]);

        pwm_speed_1[PWM_3_IDX] = int.Parse(sa[nextDataIdx++]);
        pwm_speed_2[PWM_3_IDX] = int.Parse(sa[nextDataIdx++]);
        pwm_speed_3[PWM_3_IDX] = int.Parse(sa[nextDataIdx++]);

        pwm_speed_1[PWM_4_IDX] = int.Parse(sa[nextDataIdx++]);
        pwm_speed_2[PWM_4_IDX] = int.Parse(sa[nextDataIdx++]);
        pwm_speed_3[PWM_4_IDX] = int.Parse(sa[nextDataIdx++]);

        // Offsets arrive already biased by +128 and are stored unchanged.
        ntc_offset[NTC_1_IDX] = int.Parse(sa[nextDataIdx++]);
        ntc_offset[NTC_2_IDX] = int.Parse(sa[nextDataIdx++]);
        ntc_offset[NTC_3_IDX] = int.Parse(sa[nextDataIdx++]);
        ntc_offset[NTC_4_IDX] = int.Parse(sa[nextDataIdx++]);

        // After the 141 value fields the index is 142, which must be the '#' end token. A mismatch
        // is only logged, and the method still returns true.
        if (sa[nextDataIdx][0] != '#')
        {
            Debug.LogError("RESET end token " + sa[nextDataIdx]);
        }

        // Reaching this line means every field parsed, so the result is always true; failures
        // surface as exceptions instead of a false return.
        return true;
    }

    /// <summary>
    /// Maps a part and a 1-based channel number to its array slot: analog 1 to 4 map to 4 to 7,
    /// digital, fan and NTC 1 to 4 map to 0 to 3. Any other part or number returns 0, which is the
    /// first digital, fan or sensor slot.
    /// </summary>
    public int GetIndexForKanalNr(Main.Part part, int kanalNr)
    {
        int partIdx = 0;

        if (part == Main.Part.ANALOG)
        {
            if (kanalNr == 1)
            {
                partIdx = ANA_1_IDX;
            }

            if (kanalNr == 2)
            {
                partIdx = ANA_2_IDX;
            }

            if (kanalNr == 3)
            {
                partIdx = ANA_3_IDX;
            }

            if (kanalNr == 4)
            {
                partIdx = ANA_4_IDX;
            }
        }

        if (part == Main.Part.DIGITAL)
        {
            if (kanalNr == 1)
            {
                partIdx = DIG_1_IDX;
            }

            if (kanalNr == 2)
            {
                partIdx = DIG_2_IDX;
            }

            if (kanalNr == 3)
            {
                partIdx = DIG_3_IDX;
            }

            if (kanalNr == 4)
            {
                partIdx = DIG_4_IDX;
            }
        }

        if (part == Main.Part.FAN)
        {
            if (kanalNr == 1)
            {
                partIdx = PWM_1_IDX;
            }

            if (kanalNr == 2)
            {
                partIdx = PWM_2_IDX;
            }

            if (kanalNr == 3)
            {
                partIdx = PWM_3_IDX;
            }

            if (kanalNr == 4)
            {
                partIdx = PWM_4_IDX;
            }
        }
        
        if (part == Main.Part.NTC)
        {
            if (kanalNr == 1)
            {
                partIdx = NTC_1_IDX;
            }

            if (kanalNr == 2)
            {
                partIdx = NTC_2_IDX;
            }

            if (kanalNr == 3)
            {
                partIdx = NTC_3_IDX;
            }

            if (kanalNr == 4)
            {
                partIdx = NTC_4_IDX;
            }
        }

        return partIdx;
    }

    /// <summary>
    /// Records the on/off state of one LED stripe and tells the device with an 'E' frame. Only
    /// DIGITAL and ANALOG are mapped; any other part or number falls back to slot 0, which is
    /// digital stripe 1.
    /// </summary>
    public void SetStripeActive(Main.Part part, int partNr, bool activeState)
    {
        int partIdx = 0;

        if (part == Main.Part.DIGITAL && partNr == 1)
        {
            partIdx = DIG_1_IDX;
        }
        if (part == Main.Part.DIGITAL && partNr == 2)
        {
            partIdx = DIG_2_IDX;
        }
        if (part == Main.Part.DIGITAL && partNr == 3)
        {
            partIdx = DIG_3_IDX;
        }
        if (part == Main.Part.DIGITAL && partNr == 4)
        {
            partIdx = DIG_4_IDX;
        }

        if (part == Main.Part.ANALOG && partNr == 1)
        {
            partIdx = ANA_1_IDX;
        }
        if (part == Main.Part.ANALOG && partNr == 2)
        {
            partIdx = ANA_2_IDX;
        }
        if (part == Main.Part.ANALOG && partNr == 3)
        {
            partIdx = ANA_3_IDX;
        }
        if (part == Main.Part.ANALOG && partNr == 4)
        {
            partIdx = ANA_4_IDX;
        }

        // The local flag is set before sending and even when disconnected, so GetStripeActive
        // reflects the request whether or not the frame goes out.
        stripeIsActive[partIdx] = activeState;

        // The wire stripe number is the slot plus one: digital 1 to 4 are sent as 1 to 4 and
        // analog 1 to 4 as 5 to 8. For example, analog stripe 2 is slot 5 and is sent as 6.
        if (activeState)
        {
            SendActiveCommand((byte)(partIdx + 1), 0);
        }
        else
        {
            SendActiveCommand((byte)(partIdx + 1), (byte)RainPOW.LED_QUICK_OFF_MARKER);
        }
    }

    /// <summary>
    /// Reads the local flag with the same mapping as SetStripeActive, including the fallback to
    /// slot 0 for unmatched input.
    /// </summary>
    public bool GetStripeActive(Main.Part part, int partNr)
    {
        int partIdx = 0;

        if (part == Main.Part.DIGITAL && partNr == 1)
        {
            partIdx = DIG_1_IDX;
        }
        if (part == Main.Part.DIGITAL && partNr == 2)
        {
            partIdx = DIG_2_IDX;
        }
        if (part == Main.Part.DIGITAL && partNr == 3)
        {
            partIdx = DIG_3_IDX;
        }
        if (part == Main.Part.DIGITAL && partNr == 4)
        {
            partIdx = DIG_4_IDX;
        }

        if (part == Main.Part.ANALOG && partNr == 1)
        {
            partIdx = ANA_1_IDX;
        }
        if (part == Main.Part.ANALOG && partNr == 2)
        {
            partIdx = ANA_2_IDX;
        }
        if (part == Main.Part.ANALOG && partNr == 3)
        {
            partIdx = ANA_3_IDX;
        }
        if (part == Main.Part.ANALOG && partNr == 4)
        {
            partIdx = ANA_4_IDX;
        }

        return stripeIsActive[partIdx];
    }

    /// <summary>
    /// Returns one of a stripe's three stored colours as a Unity Color. Unmatched parts, stripe
    /// numbers or colour numbers give black, because R, G and B stay 0.
    /// </summary>
    public Color GetColorFor(Main.Part part, int stripeNr, int colorNr)
    {
        int R = 0;
        int G = 0;
        int B = 0;

        if (part == Main.Part.ANALOG)
        {
            if (stripeNr == 1 && colorNr == 1)
            {
                R = color_1_R[ANA_1_IDX];
                G = color_1_G[ANA_1_IDX];
                B = color_1_B[ANA_1_IDX];
            }
            if (stripeNr == 2 && colorNr == 1)
            {
                R = color_1_R[ANA_2_IDX];
                G = color_1_G[ANA_2_IDX];
                B = color_1_B[ANA_2_IDX];
            }
            if (stripeNr == 3 && colorNr == 1)
            {
                R = color_1_R[ANA_3_IDX];
                G = color_1_G[ANA_3_IDX];
                B = color_1_B[ANA_3_IDX];
            }
            if (stripeNr == 4 && colorNr == 1)
            {
                R = color_1_R[ANA_4_IDX];
                G = color_1_G[ANA_4_IDX];
                B = color_1_B[ANA_4_IDX];
            }

            if (stripeNr == 1 && colorNr == 2)
            {
                R = color_2_R[ANA_1_IDX];
                G = color_2_G[ANA_1_IDX];
                B = color_2_B[ANA_1_IDX];
            }
            if (stripeNr == 2 && colorNr == 2)
            {
                R = color_2_R[ANA_2_IDX];
                G = color_2_G[ANA_2_IDX];
                B = color_2_B[ANA_2_IDX];
            }
            if (stripeNr == 3 && colorNr == 2)
            {
                R = color_2_R[ANA_3_IDX];
                G = color_2_G[ANA_3_IDX];
                B = color_2_B[ANA_3_IDX];
            }
            if (stripeNr == 4 && colorNr == 2)
            {
                R = color_2_R[ANA_4_IDX];
                G = color_2_G[ANA_4_IDX];
                B = color_2_B[ANA_4_IDX];
            }

            if (stripeNr == 1 && colorNr == 3)
            {
                R = color_3_R[ANA_1_IDX];
                G = color_3_G[ANA_1_IDX];
                B = color_3_B[ANA_1_IDX];
            }
            if (stripeNr == 2 && colorNr == 3)
            {
                R = color_3_R[ANA_2_IDX];
                G = color_3_G[ANA_2_IDX];
                B = color_3_B[ANA_2_IDX];
            }
            if (stripeNr == 3 && colorNr == 3)
            {
                R = color_3_R[ANA_3_IDX];
                G = color_3_G[ANA_3_IDX];
                B = color_3_B[ANA_3_IDX];
            }
            if (stripeNr == 4 && colorNr == 3)
            {
                R = color_3_R[ANA_4_IDX];
                G = color_3_G[ANA_4_IDX];
                B = color_3_B[ANA_4_IDX];
            }
        }

        if (part == Main.Part.DIGITAL)
        {
            if (stripeNr == 1 && colorNr == 1)
            {
                R = color_1_R[DIG_1_IDX];
                G = color_1_G[DIG_1_IDX];
                B = color_1_B[DIG_1_IDX];
            }
            if (stripeNr == 2 && colorNr == 1)
            {
                R = color_1_R[DIG_2_IDX];
                G = color_1_G[DIG_2_IDX];
                B = color_1_B[DIG_2_IDX];
            }
            if (stripeNr == 3 && colorNr == 1)
            {
                R = color_1_R[DIG_3_IDX];
                G = color_1_G[DIG_3_IDX];
                B = color_1_B[DIG_3_IDX];
            }
            if (stripeNr == 4 && colorNr == 1)
            {
                R = color_1_R[DIG_4_IDX];
                G = color_1_G[DIG_4_IDX];
                B = color_1_B[DIG_4_IDX];
            }

            if (stripeNr == 1 && colorNr == 2)
            {
                R = color_2_R[DIG_1_IDX];
                G = color_2_G[DIG_1_IDX];
                B = color_2_B[DIG_1_IDX];
            }
            if (stripeNr == 2 && colorNr == 2)
            {
                R = color_2_R[DIG_2_IDX];
                G = color_2_G[DIG_2_IDX];
                B = color_2_B[DIG_2_IDX];
            }
            if (stripeNr == 3 && colorNr == 2)
            {
                R = color_2_R[DIG_3_IDX];
                G = color_2_G[DIG_3_IDX];
                B = color_2_B[DIG_3_IDX];
            }
            if (stripeNr == 4 && colorNr == 2)
            {
                R = color_2_R[DIG_4_IDX];
                G = color_2_G[DIG_4_IDX];
                B = color_2_B[DIG_4_IDX];
            }

            if (stripeNr == 1 && colorNr == 3)
            {
                R = color_3_R[DIG_1_IDX];
                G = color_3_G[DIG_1_IDX];
                B = color_3_B[DIG_1_IDX];
            }
            if (stripeNr == 2 && colorNr == 3)
            {
                R = color_3_R[DIG_2_IDX];
                G = color_3_G[DIG_2_IDX];
                B = color_3_B[DIG_2_IDX];
            }
            if (stripeNr == 3 && colorNr == 3)
            {
                R = color_3_R[DIG_3_IDX];
                G = color_3_G[DIG_3_IDX];
                B = color_3_B[DIG_3_IDX];
            }
            if (stripeNr == 4 && colorNr == 3)
            {
                R = color_3_R[DIG_4_IDX];
                G = color_3_G[DIG_4_IDX];
                B = color_3_B[DIG_4_IDX];
            }
        }

        // Scales bytes 0 to 255 to Color's 0 to 1 range; a stored 128 becomes about 0.502, and the
        // alpha defaults to 1.
        return new Color(R / 255.0f, G / 255.0f, B / 255.0f);
    }

    /// <summary>
    /// Stores one colour of one stripe without sending it; the change reaches the device only
    /// through a later SendLedDataStrip or SendLedData. Unmatched input changes nothing, and the
    /// values are not range-checked here.
    /// </summary>
    public void SetColorFor(Main.Part part, int stripeNr, int colorNr, int r, int g, int b)
    {
        if (part == Main.Part.ANALOG)
        {
            if (stripeNr == 1 && colorNr == 1)
            {
                color_1_R[ANA_1_IDX] = r;
                color_1_G[ANA_1_IDX] = g;
                color_1_B[ANA_1_IDX] = b;
            }
            if (stripeNr == 2 && colorNr == 1)
            {
                color_1_R[ANA_2_IDX] = r;
                color_1_G[ANA_2_IDX] = g;
                color_1_B[ANA_2_IDX] = b;
            }
            if (stripeNr == 3 && colorNr == 1)
            {
                color_1_R[ANA_3_IDX] = r;
                color_1_G[ANA_3_IDX] = g;
                color_1_B[ANA_3_IDX] = b;
            }
            if (stripeNr == 4 && colorNr == 1)
            {
                color_1_R[ANA_4_IDX] = r;
                color_1_G[ANA_4_IDX] = g;
                color_1_B[ANA_4_IDX] = b;
            }

            if (stripeNr == 1 && colorNr == 2)
            {
                color_2_R[ANA_1_IDX] = r;
                color_2_G[ANA_1_IDX] = g;
                color_2_B[ANA_1_IDX] = b;
            }
            if (stripeNr == 2 && colorNr == 2)
            {
                color_2_R[ANA_2_IDX] = r;
                color_2_G[ANA_2_IDX] = g;
                color_2_B[ANA_2_IDX] = b;
            }
            if (stripeNr == 3 && colorNr == 2)
            {
                color_2_R[ANA_3_IDX] = r;
                color_2_G[ANA_3_IDX] = g;
                color_2_B[ANA_3_IDX] = b;
            }
            if (stripeNr == 4 && colorNr == 2)
            {
                color_2_R[ANA_4_IDX] = r;
                color_2_G[ANA_4_IDX] = g;
                color_2_B[ANA_4_IDX] = b;
            }

            if (stripeNr == 1 && colorNr == 3)
            {
                color_3_R[ANA_1_IDX] = r;
                color_3_G[ANA_1_IDX] = g;
                color_3_B[ANA_1_IDX] = b;
            }
            if (stripeNr == 2 && colorNr == 3)
            {
                color_3_R[ANA_2_IDX] = r;
                color_3_G[ANA_2_IDX] = g;
                color_3_B[ANA_2_IDX] = b;
            }
            if (stripeNr == 3 && colorNr == 3)
            {
                color_3_R[ANA_3_IDX] = r;
                color_3_G[ANA_3_IDX] = g;
                color_3_B[ANA_3_IDX] = b;
            }
            if (stripeNr == 4 && colorNr == 3)
            {
                color_3_R[ANA_4_IDX] = r;
                color_3_G[ANA_4_IDX] = g;
                color_3_B[ANA_4_IDX] = b;
            }
        }



        if (part == Main.Part.DIGITAL)
        {
            if (stripeNr == 1 && colorNr == 1)
            {
                color_1_R[DIG_1_IDX] = r;
                color_1_G[DIG_1_IDX] = g;
                color_1_B[DIG_1_IDX] = b;
            }
            if (stripeNr == 2 && colorNr == 1)
            {
                color_1_R[DIG_2_IDX] = r;
                color_1_G[DIG_2_IDX] = g;
                color_1_B[DIG_2_IDX] = b;
            }
            if (stripeNr == 3 && colorNr == 1)
            {
                color_1_R[DIG_3_IDX] = r;
                color_1_G[DIG_3_IDX] = g;
                color_1_B[DIG_3_IDX] = b;
            }
            if (stripeNr == 4 && colorNr == 1)
            {
                color_1_R[DIG_4_IDX] = r;
                color_1_G[DIG_4_IDX] = g;
                color_1_B[DIG_4_IDX] = b;
            }

            if (stripeNr == 1 && colorNr == 2)
            {
                color_2_R[DIG_1_IDX] = r;
                color_2_G[DIG_1_IDX] = g;
                color_2_B[DIG_1_IDX] = b;
            }
            if (stripeNr == 2 && colorNr == 2)
            {
                color_2_R[DIG_2_IDX] = r;
                color_2_G[DIG_2_IDX] = g;
                color_2_B[DIG_2_IDX] = b;
            }
            if (stripeNr == 3 && colorNr == 2)
            {
                color_2_R[DIG_3_IDX] = r;
                color_2_G[DIG_3_IDX] = g;
                color_2_B[DIG_3_IDX] = b;
            }
            if (stripeNr == 4 && colorNr == 2)
            {
                color_2_R[DIG_4_IDX] = r;
                color_2_G[DIG_4_IDX] = g;
                color_2_B[DIG_4_IDX] = b;
            }

            if (stripeNr == 1 && colorNr == 3)
            {
                color_3_R[DIG_1_IDX] = r;
                color_3_G[DIG_1_IDX] = g;
                color_3_B[DIG_1_IDX] = b;
            }
            if (stripeNr == 2 && colorNr == 3)
            {
                color_3_R[DIG_2_IDX] = r;
                color_3_G[DIG_2_IDX] = g;
                color_3_B[DIG_2_IDX] = b;
            }
            if (stripeNr == 3 && colorNr == 3)
            {
                color_3_R[DIG_3_IDX] = r;
                color_3_G[DIG_3_IDX] = g;
                color_3_B[DIG_3_IDX] = b;
            }
            if (stripeNr == 4 && colorNr == 3)
            {
                color_3_R[DIG_4_IDX] = r;
                color_3_G[DIG_4_IDX] = g;
                color_3_B[DIG_4_IDX] = b;
            }
        }
    }

    /// <summary>
    /// LED count for digital stripes 1 to 4; any other number returns 0.
    /// </summary>
    public int GetLedCount(int stripeNr) {
        int data = 0;
        
        if (stripeNr == 1)
        {
            data = dig_led_count[DIG_1_IDX];
        }
        if (stripeNr == 2)
        {
            data = dig_led_count[DIG_2_IDX];
        }
        if (stripeNr == 3)
        {
            data = dig_led_count[DIG_3_IDX];
        }
        if (stripeNr == 4)
        {
            data = dig_led_count[DIG_4_IDX];
        }

        return data;
    }

    /// <summary>
    /// Stores only; the count goes out as bytes 15 and 16 of the next digital stripe frame. For
    /// example, 300 is sent as 0x2C, 0x01.
    /// </summary>
    public void SetLedCount(int stripeNr, int count)
    {
        if (stripeNr == 1)
        {
            dig_led_count[DIG_1_IDX] = count;
        }
        if (stripeNr == 2)
        {
            dig_led_count[DIG_2_IDX] = count;
        }
        if (stripeNr == 3)
        {
            dig_led_count[DIG_3_IDX] = count;
        }
        if (stripeNr == 4)
        {
            dig_led_count[DIG_4_IDX] = count;
        }
    }

    /// <summary>
    /// Looks the stored code up in RGB_ORDER_NAMES. A code outside 0 to 5, which Init would accept
    /// unchecked, throws IndexOutOfRangeException.
    /// </summary>
    public string GetRgbOrderName(int stripeNr)
    {
        int rgbOrderNr = GetRgbOrder(stripeNr);

        return RGB_ORDER_NAMES[rgbOrderNr];
    }

    /// <summary>
    /// Returns the order code for digital stripes 1 to 4 and 0 (RGB) for any other number.
    /// </summary>
    public int GetRgbOrder(int stripeNr)
    {
        int data = 0;

        if (stripeNr == 1)
        {
            data = dig_rgb_order[DIG_1_IDX];
        }
        if (stripeNr == 2)
        {
            data = dig_rgb_order[DIG_2_IDX];
        }
        if (stripeNr == 3)
        {
            data = dig_rgb_order[DIG_3_IDX];
        }
        if (stripeNr == 4)
        {
            data = dig_rgb_order[DIG_4_IDX];
        }

        return data;
    }

    /// <summary>
    /// Stores only; the code is sent as byte 17 of the next digital stripe frame.
    /// </summary>
    public void SetRgbOrder(int stripeNr, int order)
    {
        if (stripeNr == 1)
        {
            dig_rgb_order[DIG_1_IDX] = order;
        }
        if (stripeNr == 2)
        {
            dig_rgb_order[DIG_2_IDX] = order;
        }
        if (stripeNr == 3)
        {
            dig_rgb_order[DIG_3_IDX] = order;
        }
        if (stripeNr == 4)
        {
            dig_rgb_order[DIG_4_IDX] = order;
        }
    }

    /// <summary>
    /// Looks up the effect number by part and stripe. Only ANALOG and DIGITAL are mapped, and
    /// everything else returns 0.
    /// </summary>
    public int GetEffektNummer(Main.Part part, int stripeNr)
    {
        int data = 0;

        if (part == Main.Part.ANALOG)
        {
            if (stripeNr == 1)
            {
                data = effekt_nr[ANA_1_IDX];
            }
            if (stripeNr == 2)
            {
                data = effekt_nr[ANA_2_IDX];
            }
            if (stripeNr == 3)
            {
                data = effekt_nr[ANA_3_IDX];
            }
            if (stripeNr == 4)
            {
                data = effekt_nr[ANA_4_IDX];
            }
        }
        
        if (part == Main.Part.DIGITAL)
        {
            if (stripeNr == 1)
            {
                data = effekt_nr[DIG_1_IDX];
            }
            if (stripeNr == 2)
            {
                data = effekt_nr[DIG_2_IDX];
            }
            if (stripeNr == 3)
            {
                data = effekt_nr[DIG_3_IDX];
            }
            if (stripeNr == 4)
            {
                data = effekt_nr[DIG_4_IDX];
            }
        }

        return data;
    }

    /// <summary>
    /// Stores only, for ANALOG or DIGITAL stripes 1 to 4; other input is ignored. The value is sent
    /// as byte 11 of the stripe frame.
    /// </summary>
    public void SetEffektNummer(Main.Part part, int stripeNr, int effekt)
    {
        if (part == Main.Part.ANALOG)
        {
            if (stripeNr == 1)
            {
                effekt_nr[ANA_1_IDX] = effekt;
            }
            if (stripeNr == 2)
            {
                effekt_nr[ANA_2_IDX] = effekt;
            }
            if (stripeNr == 3)
            {
                effekt_nr[ANA_3_IDX] = effekt;
            }
            if (stripeNr == 4)
            {
                effekt_nr[ANA_4_IDX] = effekt;
            }
        }

        if (part == Main.Part.DIGITAL)
        {
            if (stripeNr == 1)
            {
                effekt_nr[DIG_1_IDX] = effekt;
            }
            if (stripeNr == 2)
            {
                effekt_nr[DIG_2_IDX] = effekt;
            }
            if (stripeNr == 3)
            {
                effekt_nr[DIG_3_IDX] = effekt;
            }
            if (stripeNr == 4)
            {
                effekt_nr[DIG_4_IDX] = effekt;
            }
        }
    }

    /// <summary>
    /// Parameter A uses the same part and stripe lookup as GetEffektNummer and returns 0 for
    /// unmatched input.
    /// </summary>
    public int GetParamA(Main.Part part, int stripeNr)
    {
        int data = 0;

        if (part == Main.Part.ANALOG)
        {
            if (stripeNr == 1)
            {
                data = eff_param_A[ANA_1_IDX];
            }
            if (stripeNr == 2)
            {
                data = eff_param_A[ANA_2_IDX];
            }
            if (stripeNr == 3)
            {
                data = eff_param_A[ANA_3_IDX];
            }
            if (stripeNr == 4)
            {
                data = eff_param_A[ANA_4_IDX];
            }
        }
        
        if (part == Main.Part.DIGITAL)
        {
            if (stripeNr == 1)
            {
                data = eff_param_A[DIG_1_IDX];
            }

            if (stripeNr == 2)
            {
                data = eff_param_A[DIG_2_IDX];
            }

            if (stripeNr == 3)
            {
                data = eff_param_A[DIG_3_IDX];
            }
            if (stripeNr == 4)
            {
                data = eff_param_A[DIG_4_IDX];
            }
        }

        return data;
    }

    /// <summary>
    /// Stores parameter A, which is sent as byte 12 of the stripe frame.
    /// </summary>
    public void SetParamA(Main.Part part, int stripeNr, int value)
    {
        if (part == Main.Part.ANALOG)
        {
            if (stripeNr == 1)
            {
                eff_param_A[ANA_1_IDX] = value;
            }
            if (stripeNr == 2)
            {
                eff_param_A[ANA_2_IDX] = value;
            }
            if (stripeNr == 3)
            {
                eff_param_A[ANA_3_IDX] = value;
            }
            if (stripeNr == 4)
            {
                eff_param_A[ANA_4_IDX] = value;
            }
        }
        
        if (part == Main.Part.DIGITAL)
        {
            if (stripeNr == 1)
            {
                eff_param_A[DIG_1_IDX] = value;
            }
            if (stripeNr == 2)
            {
                eff_param_A[DIG_2_IDX] = value;
            }
            if (stripeNr == 3)
            {
                eff_param_A[DIG_3_IDX] = value;
            }
            if (stripeNr == 4)
            {
                eff_param_A[DIG_4_IDX] = value;
            }
        }
    }

    /// <summary>
    /// Parameter B uses the same lookup and returns 0 for unmatched input.
    /// </summary>
    public int GetParamB(Main.Part part, int stripeNr)
    {
        int data = 0;

        if (part == Main.Part.ANALOG)
        {
            if (stripeNr == 1)
            {
                data = eff_param_B[ANA_1_IDX];
            }
            if (stripeNr == 2)
            {
                data = eff_param_B[ANA_2_IDX];
            }
            if (stripeNr == 3)
            {
                data = eff_param_B[ANA_3_IDX];
            }
            if (stripeNr == 4)
            {
                data = eff_param_B[ANA_4_IDX];
            }
        }

        if (part == Main.Part.DIGITAL)
        {
            if (stripeNr == 1)
            {
                data = eff_param_B[DIG_1_IDX];
            }
            if (stripeNr == 2)
            {
                data = eff_param_B[DIG_2_IDX];
            }
            if (stripeNr == 3)
            {
                data = eff_param_B[DIG_3_IDX];
            }
            if (stripeNr == 4)
            {
                data = eff_param_B[DIG_4_IDX];
            }
        }

        return data;
    }

    /// <summary>
    /// Stores parameter B, which is sent as byte 13 of the stripe frame.
    /// </summary>
    public void SetParamB(Main.Part part, int stripeNr, int value)
    {
        if (part == Main.Part.ANALOG)
        {
            if (stripeNr == 1)
            {
                eff_param_B[ANA_1_IDX] = value;
            }
            if (stripeNr == 2)
            {
                eff_param_B[ANA_2_IDX] = value;
            }
            if (stripeNr == 3)
            {
                eff_param_B[ANA_3_IDX] = value;
            }
            if (stripeNr == 4)
            {
                eff_param_B[ANA_4_IDX] = value;
            }
        }
        
        if (part == Main.Part.DIGITAL)
        {
            if (stripeNr == 1)
            {
                eff_param_B[DIG_1_IDX] = value;
            }
            if (stripeNr == 2)
            {
                eff_param_B[DIG_2_IDX] = value;
            }
            if (stripeNr == 3)
            {
                eff_param_B[DIG_3_IDX] = value;
            }
            if (stripeNr == 4)
            {
                eff_param_B[DIG_4_IDX] = value;
            }
        }
    }

    /// <summary>
    /// Parameter C uses the same lookup and returns 0 for unmatched input.
    /// </summary>
    public int GetParamC(Main.Part part, int stripeNr)
    {
        int data = 0;

        if (part == Main.Part.ANALOG)
        {
            if (stripeNr == 1)
            {
                data = eff_param_C[ANA_1_IDX];
            }
            if (stripeNr == 2)
            {
                data = eff_param_C[ANA_2_IDX];
            }
            if (stripeNr == 3)
            {
                data = eff_param_C[ANA_3_IDX];
            }
            if (stripeNr == 4)
            {
                data = eff_param_C[ANA_4_IDX];
            }
        }
        
        if (part == Main.Part.DIGITAL)
        {
            if (stripeNr == 1)
            {
                data = eff_param_C[DIG_1_IDX];
            }
            if (stripeNr == 2)
            {
                data = eff_param_C[DIG_2_IDX];
            }
            if (stripeNr == 3)
            {
                data = eff_param_C[DIG_3_IDX];
            }
            if (stripeNr == 4)
            {
                data = eff_param_C[DIG_4_IDX];
            }
        }

        return data;
    }

    /// <summary>
    /// Stores parameter C, which is sent as byte 14. Unlike Init, this does not replace values
    /// above 100.
    /// </summary>
    public void SetParamC(Main.Part part, int stripeNr, int value)
    {
        if (part == Main.Part.ANALOG)
        {
            if (stripeNr == 1)
            {
                eff_param_C[ANA_1_IDX] = value;
            }
            if (stripeNr == 2)
            {
                eff_param_C[ANA_2_IDX] = value;
            }
            if (stripeNr == 3)
            {
                eff_param_C[ANA_3_IDX] = value;
            }
            if (stripeNr == 4)
            {
                eff_param_C[ANA_4_IDX] = value;
            }
        }
        
        if (part == Main.Part.DIGITAL)
        {
            if (stripeNr == 1)
            {
                eff_param_C[DIG_1_IDX] = value;
            }
            if (stripeNr == 2)
            {
                eff_param_C[DIG_2_IDX] = value;
            }
            if (stripeNr == 3)
            {
                eff_param_C[DIG_3_IDX] = value;
            }
            if (stripeNr == 4)
            {
                eff_param_C[DIG_4_IDX] = value;
            }
        }
    }

    /// <summary>
    /// Mode code for fans 1 to 4; any other number returns 0, which GetPwmModusName shows as
    /// constant speed.
    /// </summary>
    public int GetPwmModusNummer(int pwmNr)
    {
        int data = 0;

        if (pwmNr == 1)
        {
            data = pwm_mode_nr[PWM_1_IDX];
        }
        if (pwmNr == 2)
        {
            data = pwm_mode_nr[PWM_2_IDX];
        }
        if (pwmNr == 3)
        {
            data = pwm_mode_nr[PWM_3_IDX];
        }
        if (pwmNr == 4)
        {
            data = pwm_mode_nr[PWM_4_IDX];
        }

        return data;
    }

    /// <summary>
    /// Stores only; the mode is sent as byte 2 of the fan frame.
    /// </summary>
    public void SetPwmModusNummer(int pwmNr, int pwmModus)
    {
        if (pwmNr == 1)
        {
            pwm_mode_nr[PWM_1_IDX] = pwmModus;
        }
        if (pwmNr == 2)
        {
            pwm_mode_nr[PWM_2_IDX] = pwmModus;
        }
        if (pwmNr == 3)
        {
            pwm_mode_nr[PWM_3_IDX] = pwmModus;
        }
        if (pwmNr == 4)
        {
            pwm_mode_nr[PWM_4_IDX] = pwmModus;
        }
    }

    /// <summary>
    /// Builds a display name from a mode code. Codes 1 and 2 use sensor 1, 3 and 4 sensor 2, 5 and
    /// 6 sensor 3, and 7 and 8 sensor 4. Odd codes mean one threshold and even codes two; for
    /// example, 6 gives sensor 3's name with " w/ 2 Thresholds". Any other code, including 0,
    /// returns "Constant Speed".
    /// </summary>
    public string GetPwmModusName(int modusNr)
    {
        if (modusNr == 1)
        {
            return main.name_ntc_1 + " w/ 1 Threshold";
        }
        if (modusNr == 2)
        {
            return main.name_ntc_1 + " w/ 2 Thresholds";
        }
        if (modusNr == 3)
        {
            return main.name_ntc_2 + " w/ 1 Threshold";
        }
        if (modusNr == 4)
        {
            return main.name_ntc_2 + " w/ 2 Thresholds";
        }
        if (modusNr == 5)
        {
            return main.name_ntc_3 + " w/ 1 Threshold";
        }
        if (modusNr == 6)
        {
            return main.name_ntc_3 + " w/ 2 Thresholds";
        }
        if (modusNr == 7)
        {
            return main.name_ntc_4 + " w/ 1 Threshold";
        }
        if (modusNr == 8)
        {
            return main.name_ntc_4 + " w/ 2 Thresholds";
        }

        return "Constant Speed";
    }

    /// <summary>
    /// Returns speed level 1, 2 or 3 of fans 1 to 4, or 0 when either number is out of range.
    /// </summary>
    public int GetSpeedFor(int pwmNr, int speedNr)
    {
        // pwm_speed_1, pwm_speed_2, pwm_speed_3

        if (pwmNr == 1 && speedNr == 1)
        {
            return pwm_speed_1[PWM_1_IDX];
        }
        if (pwmNr == 1 && speedNr == 2)
        {
            return pwm_speed_2[PWM_1_IDX];
        }
        if (pwmNr == 1 && speedNr == 3)
        {
            return pwm_speed_3[PWM_1_IDX];
        }

        if (pwmNr == 2 && speedNr == 1)
        {
            return pwm_speed_1[PWM_2_IDX];
        }
        if (pwmNr == 2 && speedNr == 2)
        {
            return pwm_speed_2[PWM_2_IDX];
        }
        if (pwmNr == 2 && speedNr == 3)
        {
            return pwm_speed_3[PWM_2_IDX];
        }

        if (pwmNr == 3 && speedNr == 1)
        {
            return pwm_speed_1[PWM_3_IDX];
        }
        if (pwmNr == 3 && speedNr == 2)
        {
            return pwm_speed_2[PWM_3_IDX];
        }
        if (pwmNr == 3 && speedNr == 3)
        {
            return pwm_speed_3[PWM_3_IDX];
        }

        if (pwmNr == 4 && speedNr == 1)
        {
            return pwm_speed_1[PWM_4_IDX];
        }
        if (pwmNr == 4 && speedNr == 2)
        {
            return pwm_speed_2[PWM_4_IDX];
        }
        if (pwmNr == 4 && speedNr == 3)
        {
            return pwm_speed_3[PWM_4_IDX];
        }

        return 0;
    }

    /// <summary>
    /// Stores only; levels 1 to 3 are sent as bytes 3 to 5 of the fan frame.
    /// </summary>
    public void SetSpeedFor(int pwmNr, int speedNr, int speedValue)
    {
        if (pwmNr == 1 && speedNr == 1)
        {
            pwm_speed_1[PWM_1_IDX] = speedValue;
        }
        if (pwmNr == 1 && speedNr == 2)
        {
            pwm_speed_2[PWM_1_IDX] = speedValue;
        }
        if (pwmNr == 1 && speedNr == 3)
        {
            pwm_speed_3[PWM_1_IDX] = speedValue;
        }

        if (pwmNr == 2 && speedNr == 1)
        {
            pwm_speed_1[PWM_2_IDX] = speedValue;
        }
        if (pwmNr == 2 && speedNr == 2)
        {
            pwm_speed_2[PWM_2_IDX] = speedValue;
        }
        if (pwmNr == 2 && speedNr == 3)
        {
            pwm_speed_3[PWM_2_IDX] = speedValue;
        }

        if (pwmNr == 3 && speedNr == 1)
        {
            pwm_speed_1[PWM_3_IDX] = speedValue;
        }
        if (pwmNr == 3 && speedNr == 2)
        {
            pwm_speed_2[PWM_3_IDX] = speedValue;
        }
        if (pwmNr == 3 && speedNr == 3)
        {
            pwm_speed_3[PWM_3_IDX] = speedValue;
        }

        if (pwmNr == 4 && speedNr == 1)
        {
            pwm_speed_1[PWM_4_IDX] = speedValue;
        }
        if (pwmNr == 4 && speedNr == 2)
        {
            pwm_speed_2[PWM_4_IDX] = speedValue;
        }
        if (pwmNr == 4 && speedNr == 3)
        {
            pwm_speed_3[PWM_4_IDX] = speedValue;
        }
    }

    /// <summary>
    /// Returns the stored RPM value for fans 1 to 4 and 0 for any other number.
    /// </summary>
    public int GetRpmFor(int pwmNr)
    {
        if (pwmNr == 1)
        {
            return rpm_1_value;
        }
        if (pwmNr == 2)
        {
            return rpm_2_value;
        }
        if (pwmNr == 3)
        {
            return rpm_3_value;
        }
        if (pwmNr == 4)
        {
            return rpm_4_value;
        }

        return 0;
    }

    /// <summary>
    /// Parameter number 1 selects A and 2 selects B; any other combination returns 0.
    /// </summary>
    public int GetNtcParam(int ntcNr, int paramNr)
    {
        if (ntcNr == 1 && paramNr == 1)
        {
            return ntc_param_A[NTC_1_IDX];
        }
        if (ntcNr == 1 && paramNr == 2)
        {
            return ntc_param_B[NTC_1_IDX];
        }

        if (ntcNr == 2 && paramNr == 1)
        {
            return ntc_param_A[NTC_2_IDX];
        }
        if (ntcNr == 2 && paramNr == 2)
        {
            return ntc_param_B[NTC_2_IDX];
        }

        if (ntcNr == 3 && paramNr == 1)
        {
            return ntc_param_A[NTC_3_IDX];
        }
        if (ntcNr == 3 && paramNr == 2)
        {
            return ntc_param_B[NTC_3_IDX];
        }

        if (ntcNr == 4 && paramNr == 1)
        {
            return ntc_param_A[NTC_4_IDX];
        }
        if (ntcNr == 4 && paramNr == 2)
        {
            return ntc_param_B[NTC_4_IDX];
        }

        return 0;
    }

    /// <summary>
    /// Stores only; A and B are sent as bytes 3 and 4 of the sensor frame.
    /// </summary>
    public void SetNtcParam(int ntcNr, int paramNr, int value)
    {
        if (ntcNr == 1 && paramNr == 1)
        {
            ntc_param_A[NTC_1_IDX] = value;
        }
        if (ntcNr == 1 && paramNr == 2)
        {
            ntc_param_B[NTC_1_IDX] = value;
        }

        if (ntcNr == 2 && paramNr == 1)
        {
            ntc_param_A[NTC_2_IDX] = value;
        }
        if (ntcNr == 2 && paramNr == 2)
        {
            ntc_param_B[NTC_2_IDX] = value;
        }

        if (ntcNr == 3 && paramNr == 1)
        {
            ntc_param_A[NTC_3_IDX] = value;
        }
        if (ntcNr == 3 && paramNr == 2)
        {
            ntc_param_B[NTC_3_IDX] = value;
        }

        if (ntcNr == 4 && paramNr == 1)
        {
            ntc_param_A[NTC_4_IDX] = value;
        }
        if (ntcNr == 4 && paramNr == 2)
        {
            ntc_param_B[NTC_4_IDX] = value;
        }
    }

    /// <summary>
    /// Converts the stored biased byte back to a signed offset. A stored 123 returns -5 and 128
    /// returns 0. Because value starts at 128, an unmatched sensor number also returns 0.
    /// </summary>
    public int GetNtcOffset(int ntcNr)
    {
        int value = 128;

        if (ntcNr == 1)
        {
            value = ntc_offset[NTC_1_IDX];
        }
        if (ntcNr == 2)
        {
            value = ntc_offset[NTC_2_IDX];
        }
        if (ntcNr == 3)
        {
            value = ntc_offset[NTC_3_IDX];
        }
        if (ntcNr == 4)
        {
            value = ntc_offset[NTC_4_IDX];
        }

        return value - 128;
    }

    /// <summary>
    /// Adds the +128 bias before storing; for example, -5 is stored as 123 and sent as that byte.
    /// Offsets from -128 to 127 map to 0 to 255.
    /// </summary>
    public void SetNtcOffset(int ntcNr, int value)
    {
        int data = value + 128;

        if (ntcNr == 1)
        {
            ntc_offset[NTC_1_IDX] = data;
        }
        if (ntcNr == 2)
        {
            ntc_offset[NTC_2_IDX] = data;
        }
        if (ntcNr == 3)
        {
            ntc_offset[NTC_3_IDX] = data;
        }
        if (ntcNr == 4)
        {
            ntc_offset[NTC_4_IDX] = data;
        }
    }

    /// <summary>
    /// Returns the latest reading from a 'J' reply for sensors 1 to 4, or 0 for any other number.
    /// </summary>
    public int GetNtcAktuell(int ntcNr)
    {
        if (ntcNr == 1)
        {
            return ntc_1_value;
        }
        if (ntcNr == 2)
        {
            return ntc_2_value;
        }
        if (ntcNr == 3)
        {
            return ntc_3_value;
        }
        if (ntcNr == 4)
        {
            return ntc_4_value;
        }

        return 0;
    }

    /// <summary>
    /// Runs every frame: it sends at most one queued text line and handles at most one received
    /// entry.
    /// </summary>
    public void Update()
    {
        if (rainpowConnected)
        {
            SendNextSerialMessage();
        }

        // Daten prüfen
        if (serialReceivedData.Count > 0)
        {
            // Takes the oldest entry and removes it before parsing, so an entry that throws during
            // parsing is not retried.
            string serialData = serialReceivedData[0];
            serialReceivedData.RemoveAt(0);

            // Empty entries are dropped, and entries whose first character is neither 'R' nor 'J'
            // are removed without effect.
            if (serialData.Length > 0)
            {
                if (serialData[0] == 'R')
                {
                    // The configuration reply is the only place that sets the connected flag. The
                    // device therefore counts as found only after it answers the handshake with a
                    // full 'R' line.
                    rainpowConnected = Init(serialData);
                }

                if (serialData[0] == 'J')
                {
                    // A 'J' reply carries the four sensor readings in fields 1 to 4 after the tag;
                    // a shorter line or a non-numeric field throws.
                    string[] sa = serialData.Split(';');

                    ntc_1_value = int.Parse(sa[1]);
                    ntc_2_value = int.Parse(sa[2]);
                    ntc_3_value = int.Parse(sa[3]);
                    ntc_4_value = int.Parse(sa[4]);

                    // Main is notified only after all four values are stored, so it reads a
                    // consistent set.
                    main.UpdateNtcAktuell();
                }
            }
        }
    }

    /// <summary>
    /// Runs forever from Start. While disconnected it tries one port every half second in list
    /// order. When the list is exhausted it re-scans the ports and starts again from the first.
    /// While connected it shows the firmware version and checks every two seconds that the port is
    /// still open.
    /// </summary>
    private System.Collections.IEnumerator SearchForRainPow()
    {
        // Short initial delay before the first attempt.
        yield return new WaitForSeconds(0.5f);

        while (true)
        {
            if (!rainpowConnected)
            {
                main.UpdateStatusText("Waiting for RainPOW2...");
                // The index passing the list length means every listed port has been tried, so the
                // else branch rebuilds the list.
                if (comPortCurrent < serialPort.comPorts.Count)
                {
                    // A port is tried only after the port scan has reported "Complete"; until then
                    // the index does not advance and the loop just waits.
                    if (serialPort.scanStatus == "Complete")
                    {
                        // Closes the port from the previous attempt before switching, since the
                        // same serial component is reused for each port.
                        if (serialPort.SerialPort != null)
                        {
                            if (serialPort.SerialPort.IsOpen == true)
                            {
                                serialPort.SerialPort.Close();
                            }
                        }

                        // The index moves on right after the attempt is started, without waiting
                        // for a reply. A reply to this port's handshake is picked up by Update at
                        // any later time.
                        string CurrentPort = (string)serialPort.comPorts[comPortCurrent];
                        OnOpenComPort(CurrentPort);
                        comPortCurrent++;
                    }
                }
                else
                {
                    // Resets the index and rebuilds the port list, then gives the scan a moment
                    // before the next loop pass checks scanStatus.
                    main.messageDump.text += "Re-scan COM Ports\n";
                    comPortCurrent = 0;
                    serialPort.PopulateComPorts();
                    yield return new WaitForSeconds(0.25f);
                }
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                // Divides by 100 and formats with two decimals, then replaces a comma with a dot,
                // so 123 shows as "1.23" even where the culture uses a decimal comma.
                string version = (rpw2_version / 100.0f).ToString("N2").Replace(",", ".");

                main.UpdateStatusText("Firmware v" + version);

                yield return new WaitForSeconds(2f);

                // A closed port clears the flag, which returns the loop to searching from the
                // saved port index. The Send methods stop writing at the same moment.
                if (!serialPort.SerialPort.IsOpen)
                {
                    rainpowConnected = false;
                }
            }
        }
    }

    /// <summary>
    /// Selects the port on the serial component and starts the open and handshake sequence as a
    /// separate coroutine, so the search loop is not blocked.
    /// </summary>
    private void OnOpenComPort(string comPort)
    {
        Debug.Log("Teste COM Port: " + comPort);
        main.messageDump.text += "Teste COM Port: " + comPort + "\n";
        serialPort.ComPort = comPort;
        StartCoroutine(SendDetectionMessage());
    }

    /// <summary>
    /// Opens the selected port, waits 20 ms, and sends the handshake only if the port actually
    /// opened. A failed open just leaves this port unanswered.
    /// </summary>
    private System.Collections.IEnumerator SendDetectionMessage()
    {
        serialPort.OpenSerialPort();
        yield return new WaitForSeconds(0.02f);

        if (serialPort.SerialPort.IsOpen == true)
        {
            SendRainpowHandshake();
        }
    }

    /// <summary>
    /// Sends the oldest queued line and removes it; an empty queue does nothing.
    /// </summary>
    private void SendNextSerialMessage()
    {
        if (serialCmdQueue.Count > 0)
        {
            string data = serialCmdQueue[0];

            serialCmdQueue.RemoveAt(0);

            serialPort.SendSerialDataAsLine(data);
        }
    }

    /// <summary>
    /// Queues the serial component's latest RawData for Update to handle on a later frame.
    /// </summary>
    public void OnDataReceived()
    {
        serialReceivedData.Add(serialPort.RawData);
    }

    /// <summary>
    /// Polls the device for sensor readings once a second. The answer comes back as a 'J' line
    /// handled in Update.
    /// </summary>
    private System.Collections.IEnumerator RequestNtcRpmValues()
    {
        while (true)
        {
            // alle 1 Sekunden den aktuellen Zustand holen
            yield return new WaitForSeconds(1f);

            // No request is sent when running in the macOS editor.
            if (Application.platform != RuntimePlatform.OSXEditor)
            {
                if (rainpowConnected)
                {
                    // Written directly rather than through serialCmdQueue, so it does not wait
                    // behind queued lines.
                    serialPort.SendSerialDataAsLine("#J");
                }
            }
        }
    }

    /// <summary>
    /// Sends the first listed stripe's settings, then copies those settings into each further
    /// listed stripe and sends that stripe too, so all listed stripes end up identical. The list
    /// must have at least one entry, because index 0 is read unconditionally.
    /// </summary>
    public void SendLedData(Main.Part part, List<int> aktiveKanaele)
    {
        SendLedDataStrip(part, aktiveKanaele[0]);
        if (aktiveKanaele.Count > 1)
        {
            for (int i = 1; i < aktiveKanaele.Count; i++)
            {
                CopyLedParams(part, aktiveKanaele[0], aktiveKanaele[i]);
                SendLedDataStrip(part, aktiveKanaele[i]);
            }
        }
    }

    /// <summary>
    /// Encodes one stripe's stored settings as a binary frame. The frame has '#', a command letter
    /// ('A' to 'D' for analog, 'K' to 'N' for digital), nine colour bytes, the effect number and
    /// parameters A, B and C. Digital frames add the LED count and order code. An unmatched stripe
    /// number keeps the defaults 'A' and slot 0.
    /// </summary>
    public void SendLedDataStrip(Main.Part part, int stripeNr)
    {
        int partIdx = 0;
        char serialCommand = 'A';
        // The buffer always holds 18 bytes, the digital size. For analog stripes byteCount is
        // lowered to 15 and only that prefix is sent.
        int byteCount = 18;
        byte[] ledData = new byte[byteCount];

        if (part == Main.Part.ANALOG)
        {
            byteCount = 15;
            if (stripeNr == 1)
            {
                serialCommand = 'A';
                partIdx = ANA_1_IDX;
            }
            if (stripeNr == 2)
            {
                serialCommand = 'B';
                partIdx = ANA_2_IDX;
            }
            if (stripeNr == 3)
            {
                serialCommand = 'C';
                partIdx = ANA_3_IDX;
            }
            if (stripeNr == 4)
            {
                serialCommand = 'D';
                partIdx = ANA_4_IDX;
            }
        }

        if (part == Main.Part.DIGITAL)
        {
            if (stripeNr == 1)
            {
                serialCommand = 'K';
                partIdx = DIG_1_IDX;
            }
            if (stripeNr == 2)
            {
                serialCommand = 'L';
                partIdx = DIG_2_IDX;
            }
            if (stripeNr == 3)
            {
                serialCommand = 'M';
                partIdx = DIG_3_IDX;
            }
            if (stripeNr == 4)
            {
                serialCommand = 'N';
                partIdx = DIG_4_IDX;
            }
        }

        // Sending a stripe's settings marks it active locally, even when not connected.
        stripeIsActive[partIdx] = true;

        ledData[0] = Convert.ToByte('#');
        ledData[1] = Convert.ToByte(serialCommand);

        // Each int is cast to byte, which keeps its low eight bits, so stored values need to be
        // within 0 to 255 to arrive unchanged.
        ledData[2] = (byte)(color_1_R[partIdx]);
        ledData[3] = (byte)(color_1_G[partIdx]);
        ledData[4] = (byte)(color_1_B[partIdx]);

        ledData[5] = (byte)(color_2_R[partIdx]);
        ledData[6] = (byte)(color_2_G[partIdx]);
        ledData[7] = (byte)(color_2_B[partIdx]);

        ledData[8] = (byte)(color_3_R[partIdx]);
        ledData[9] = (byte)(color_3_G[partIdx]);
        ledData[10] = (byte)(color_3_B[partIdx]);

        ledData[11] = (byte)(effekt_nr[partIdx]);

        ledData[12] = (byte)(eff_param_A[partIdx]);
        ledData[13] = (byte)(eff_param_B[partIdx]);
        ledData[14] = (byte)(eff_param_C[partIdx]);

        // The LED count is split low byte first: 300 (0x012C) becomes 0x2C, 0x01, followed by the
        // order code at byte 17.
        if (part == Main.Part.DIGITAL)
        {
            ledData[15] = (byte)(dig_led_count[partIdx] & 0xFF);
            ledData[16] = (byte)((dig_led_count[partIdx] >> 8) & 0xFF);
            ledData[17] = (byte)dig_rgb_order[partIdx];
        }

        // Nothing is written while disconnected; the local settings and active flag still changed.
        if (rainpowConnected)
        {
            serialPort.SendSerialByteArray(ledData, 0, byteCount);
        }
    }

    /// <summary>
    /// Copies the colours, effect and parameters from one stripe to another of the same part, plus
    /// the LED count and order code for digital stripes. Slots come from GetIndexForKanalNr, so
    /// unmatched numbers resolve to slot 0.
    /// </summary>
    public void CopyLedParams(Main.Part part, int sourceStripe, int destStripe)
    {
        int partSourceIdx = GetIndexForKanalNr(part, sourceStripe);
        int partDestIdx = GetIndexForKanalNr(part, destStripe);

        color_1_R[partDestIdx] = color_1_R[partSourceIdx];
        color_1_G[partDestIdx] = color_1_G[partSourceIdx];
        color_1_B[partDestIdx] = color_1_B[partSourceIdx];

        color_2_R[partDestIdx] = color_2_R[partSourceIdx];
        color_2_G[partDestIdx] = color_2_G[partSourceIdx];
        color_2_B[partDestIdx] = color_2_B[partSourceIdx];

        color_3_R[partDestIdx] = color_3_R[partSourceIdx];
        color_3_G[partDestIdx] = color_3_G[partSourceIdx];
        color_3_B[partDestIdx] = color_3_B[partSourceIdx];

        effekt_nr[partDestIdx] = effekt_nr[partSourceIdx];

        eff_param_A[partDestIdx] = eff_param_A[partSourceIdx];
        eff_param_B[partDestIdx] = eff_param_B[partSourceIdx];
        eff_param_C[partDestIdx] = eff_param_C[partSourceIdx];

        if (part == Main.Part.DIGITAL)
        {
            dig_led_count[partDestIdx] = dig_led_count[partSourceIdx];
            dig_rgb_order[partDestIdx] = dig_rgb_order[partSourceIdx];
        }
    }

    /// <summary>
    /// Sends raw pixel bytes to one digital stripe as '#', 'P', the stripe slot (0 to 3, not the
    /// 1-based number), a length byte and the data. Unmatched stripe numbers use slot 0.
    /// </summary>
    public void SendFlexiblePixelData(int stripeNr, byte[] data)
    {
        int dataLength = data.Length + 4;
        byte[] byteArray = new byte[dataLength];

        int stripeIDX = 0;
        if (stripeNr == 1)
        {
            stripeIDX = DIG_1_IDX;
        }
        if (stripeNr == 2)
        {
            stripeIDX = DIG_2_IDX;
        }
        if (stripeNr == 3)
        {
            stripeIDX = DIG_3_IDX;
        }
        if (stripeNr == 4)
        {
            stripeIDX = DIG_4_IDX;
        }

        byteArray[0] = Convert.ToByte('#');
        byteArray[1] = Convert.ToByte('P');

        byteArray[2] = (byte)stripeIDX;
        // The length byte counts the whole frame, header included; 30 data bytes give 34. It fits
        // the byte only while the data is at most 251 bytes.
        byteArray[3] = (byte)(data.Length + 4);
        for (int i = 0; i < data.Length; i++)
        {
            byteArray[4 + i] = data[i];
        }

        if (rainpowConnected)
        {
            serialPort.SendSerialByteArray(byteArray, 0, dataLength);
        }
    }

    /// <summary>
    /// Sends a power-of-two block of pixels to one digital stripe as '#', 'T', the stripe slot, the
    /// exponent and then 2^po2 LEDs of three bytes each.
    /// </summary>
    public void SendPo2PixelData(int stripeNr, byte[] data, int po2)
    {
        // Frame size is 2^po2 × 3 + 4. For example, po2 = 5 gives 32 LEDs, 96 data bytes and a
        // 100-byte frame.
        int po2PixelCount = ((int)Mathf.Pow(2, po2) * 3) + 4; // x LED * 3 bytes + Overhead
        byte[] byteArray = new byte[po2PixelCount];

        int stripeIDX = 0;
        if (stripeNr == 1)
        {
            stripeIDX = DIG_1_IDX;
        }
        if (stripeNr == 2)
        {
            stripeIDX = DIG_2_IDX;
        }
        if (stripeNr == 3)
        {
            stripeIDX = DIG_3_IDX;
        }
        if (stripeNr == 4)
        {
            stripeIDX = DIG_4_IDX;
        }

        byteArray[0] = Convert.ToByte('#');
        byteArray[1] = Convert.ToByte('T');

        byteArray[2] = (byte)stripeIDX;
        byteArray[3] = (byte)po2;

        // Copies exactly 2^po2 × 3 bytes from the start of data, so data must hold at least that
        // many; any extra bytes are ignored.
        for (int i = 0; i < po2PixelCount - 4; i++)
        {
            byteArray[4 + i] = data[i];
        }

        if (rainpowConnected)
        {
            serialPort.SendSerialByteArray(byteArray, 0, po2PixelCount);
        }
    }

    /// <summary>
    /// Sends pixel bytes to one digital stripe as '#', 'Q', the stripe slot and the data, with no
    /// length or size field. The frame is therefore data.Length + 3 bytes.
    /// </summary>
    public void SendFixedPixelData(int stripeNr, byte[] data)
    {
        int dataLength = data.Length + 3;
        byte[] byteArray = new byte[dataLength];

        int stripeIDX = 0;
        if (stripeNr == 1)
        {
            stripeIDX = DIG_1_IDX;
        }
        if (stripeNr == 2)
        {
            stripeIDX = DIG_2_IDX;
        }
        if (stripeNr == 3)
        {
            stripeIDX = DIG_3_IDX;
        }
        if (stripeNr == 4)
        {
            stripeIDX = DIG_4_IDX;
        }

        byteArray[0] = Convert.ToByte('#');
        byteArray[1] = Convert.ToByte('Q');

        byteArray[2] = (byte)stripeIDX;
        for (int i = 0; i < data.Length; i++)
        {
            byteArray[3 + i] = data[i];
        }

        if (rainpowConnected)
        {
            serialPort.SendSerialByteArray(byteArray, 0, dataLength);
        }
    }

    /// <summary>
    /// Fan counterpart of SendLedData: the first listed fan is sent as stored, and each further fan
    /// gets its mode and speeds copied from the first before being sent. The list must not be
    /// empty.
    /// </summary>
    public void SendPwmData(Main.Part part, List<int> aktiveKanaele)
    {
        SendPwmDataSingle(part, aktiveKanaele[0]);
        if (aktiveKanaele.Count > 1)
        {
            for (int i = 1; i < aktiveKanaele.Count; i++)
            {
                CopyPwmParams(part, aktiveKanaele[0], aktiveKanaele[i]);
                SendPwmDataSingle(part, aktiveKanaele[i]);
            }
        }
    }

    /// <summary>
    /// Builds a six-byte fan frame: '#', 'F' to 'I' for fans 1 to 4, the mode code and speed levels
    /// 1 to 3. An unmatched fan number keeps 'F' and slot 0.
    /// </summary>
    private void SendPwmDataSingle(Main.Part part, int pwmNr)
    {
        int partIdx = 0;
        char serialCommand = 'F';
        int byteCount = 6;
        byte[] fanData = new byte[byteCount];

        if (pwmNr == 1)
        {
            serialCommand = 'F';
            partIdx = PWM_1_IDX;
        }
        if (pwmNr == 2)
        {
            serialCommand = 'G';
            partIdx = PWM_2_IDX;
        }
        if (pwmNr == 3)
        {
            serialCommand = 'H';
            partIdx = PWM_3_IDX;
        }
        if (pwmNr == 4)
        {
            serialCommand = 'I';
            partIdx = PWM_4_IDX;
        }

        fanData[0] = Convert.ToByte('#');
        fanData[1] = Convert.ToByte(serialCommand);

        fanData[2] = (byte)pwm_mode_nr[partIdx];

        fanData[3] = (byte)pwm_speed_1[partIdx];
        fanData[4] = (byte)pwm_speed_2[partIdx];
        fanData[5] = (byte)pwm_speed_3[partIdx];

        if (rainpowConnected)
        {
            serialPort.SendSerialByteArray(fanData, 0, byteCount);
        }
    }

    /// <summary>
    /// Copies the mode and three speed levels. The fan arrays have four elements, so part must map
    /// channel numbers to slots 0 to 3 (FAN, DIGITAL or NTC); ANALOG maps to 4 to 7.
    /// </summary>
    public void CopyPwmParams(Main.Part part, int sourcePwm, int destPwm)
    {
        int partSourceIdx = GetIndexForKanalNr(part, sourcePwm);
        int partDestIdx = GetIndexForKanalNr(part, destPwm);

        pwm_mode_nr[partDestIdx] = pwm_mode_nr[partSourceIdx];

        pwm_speed_1[partDestIdx] = pwm_speed_1[partSourceIdx];
        pwm_speed_2[partDestIdx] = pwm_speed_2[partSourceIdx];
        pwm_speed_3[partDestIdx] = pwm_speed_3[partSourceIdx];
    }

    /// <summary>
    /// Sensor counterpart of SendLedData: the first listed sensor is sent as stored, and each
    /// further one gets its parameters and offset copied from the first before being sent. The list
    /// must not be empty.
    /// </summary>
    public void SendNtcData(Main.Part part, List<int> aktiveKanaele)
    {
        SendNtcDataSingle(part, aktiveKanaele[0]);
        if (aktiveKanaele.Count > 1)
        {
            for (int i = 1; i < aktiveKanaele.Count; i++)
            {
                CopyNtcParams(part, aktiveKanaele[0], aktiveKanaele[i]);
                SendNtcDataSingle(part, aktiveKanaele[i]);
            }
        }
    }

    /// <summary>
    /// Builds a six-byte sensor frame: '#', 'O', the sensor number, parameters A and B and the
    /// biased offset.
    /// </summary>
    private void SendNtcDataSingle(Main.Part part, int ntcNr)
    {
        int ntcIdx = 0;
        char serialCommand = 'O';
        int byteCount = 6;
        byte[] ntcData = new byte[byteCount];

        if (ntcNr == 1)
        {
            ntcIdx = NTC_1_IDX;
        }
        if (ntcNr == 2)
        {
            ntcIdx = NTC_2_IDX;
        }
        if (ntcNr == 3)
        {
            ntcIdx = NTC_3_IDX;
        }
        if (ntcNr == 4)
        {
            ntcIdx = NTC_4_IDX;
        }

        ntcData[0] = Convert.ToByte('#');
        ntcData[1] = Convert.ToByte(serialCommand);

        // Unlike the stripe and pixel frames, this field carries the 1-based sensor number as
        // passed in, not the array slot.
        ntcData[2] = (byte)ntcNr;

        ntcData[3] = (byte)ntc_param_A[ntcIdx];
        ntcData[4] = (byte)ntc_param_B[ntcIdx];

        // The stored offset already includes the +128 bias, so an offset of -5 goes out as 123.
        ntcData[5] = (byte)ntc_offset[ntcIdx];

        if (rainpowConnected)
        {
            serialPort.SendSerialByteArray(ntcData, 0, byteCount);
        }
    }

    /// <summary>
    /// Copies both parameters and the biased offset between sensors. As in CopyPwmParams, part must
    /// map channel numbers to slots 0 to 3.
    /// </summary>
    public void CopyNtcParams(Main.Part part, int sourceNtc, int destNtc)
    {
        int partSourceIdx = GetIndexForKanalNr(part, sourceNtc);
        int partDestIdx = GetIndexForKanalNr(part, destNtc);

        ntc_param_A[partDestIdx] = ntc_param_A[partSourceIdx];
        ntc_param_B[partDestIdx] = ntc_param_B[partSourceIdx];
        ntc_offset[partDestIdx] = ntc_offset[partSourceIdx];
    }

    /// <summary>
    /// Three-byte frame '#', 'V', volume; the volume is cast to byte, so only its low eight bits
    /// are sent.
    /// </summary>
    public void SendMusicVolume(int volume)
    {
        byte[] musicData = new byte[3];
        musicData[0] = Convert.ToByte('#');
        musicData[1] = Convert.ToByte('V');
        musicData[2] = (byte)volume;

        if (rainpowConnected)
        {
            serialPort.SendSerialByteArray(musicData, 0, 3);
        }
    }

    /// <summary>
    /// Two-byte frame '#', 'Z' with no payload, sent only while connected.
    /// </summary>
    public void SendResetCommand()
    {
        byte[] resetData = new byte[2];
        resetData[0] = Convert.ToByte('#');
        resetData[1] = Convert.ToByte('Z');

        if (rainpowConnected)
        {
            serialPort.SendSerialByteArray(resetData, 0, 2);
        }
    }

    /// <summary>
    /// Four-byte 'E' frame: a 1-based stripe number (5 to 8 for analog, as computed in
    /// SetStripeActive) and a value byte.
    /// </summary>
    public void SendActiveCommand(byte stripeNr, byte value)
    {
        byte[] activeData = new byte[4];
        activeData[0] = Convert.ToByte('#');
        activeData[1] = Convert.ToByte('E');
        activeData[2] = stripeNr;
        activeData[3] = value;

        if (rainpowConnected)
        {
            serialPort.SendSerialByteArray(activeData, 0, 4);
        }
    }

    /// <summary>
    /// Seven-byte 'X' frame carrying a stripe number, an active byte and an RGB colour. It does not
    /// change any stored colour.
    /// </summary>
    public void SendMonitorOverrideLed(byte stripeNr, byte active, byte r, byte g, byte b)
    {
        byte[] overrideData = new byte[7];
        overrideData[0] = Convert.ToByte('#');
        overrideData[1] = Convert.ToByte('X');
        overrideData[2] = stripeNr;
        overrideData[3] = active;
        overrideData[4] = r;
        overrideData[5] = g;
        overrideData[6] = b;

        if (rainpowConnected)
        {
            serialPort.SendSerialByteArray(overrideData, 0, 7);
        }
    }

    /// <summary>
    /// Five-byte 'Y' frame carrying a fan number, an active byte and a speed. It does not change
    /// any stored speed.
    /// </summary>
    public void SendMonitorOverridePwm(byte pwmNr, byte active, byte speed)
    {
        byte[] overrideData = new byte[5];
        overrideData[0] = Convert.ToByte('#');
        overrideData[1] = Convert.ToByte('Y');
        overrideData[2] = pwmNr;
        overrideData[3] = active;
        overrideData[4] = speed;

        if (rainpowConnected)
        {
            serialPort.SendSerialByteArray(overrideData, 0, 5);
        }
    }

    /// <summary>
    /// Sent as a text line, not a binary frame, and without the connected check, because it is what
    /// lets the device become connected. Its expected answer is the 'R' configuration line parsed
    /// by Init.
    /// </summary>
    public void SendRainpowHandshake()
    {
        Debug.Log("Handshake mit " + serialPort.ComPort);
        main.messageDump.text += "Handshake mit: " + serialPort.ComPort + "\n";
        serialPort.SendSerialDataAsLine("#RPW2");
    }
}
