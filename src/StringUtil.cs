/*
 * Looks up localised text and formats numbers and times for display. Every formatter clears and
 * reuses the static sb, so calls must not run at once on several threads; each returns a fresh
 * string copy. GetIngameText picks the column matching UIDisplayText.m_Language and passes Arabic
 * through RTL.
 */
using UnityEngine;
using System;
using System.Text;
using System.Globalization;

public class StringUtil
{
    private static StringBuilder sb = new StringBuilder();
    private static StringBuilder sb1 = new StringBuilder();

    public static string GetIngameText(string id)
    {
        string result = null;
        string lan = UIDisplayText.m_Language;

        GameData.LanTable table = TableManager.Instance.GetLanTable(id);
        if (table != null)
        {
            if (lan == "kr")
                result = table.ko;
            else if (lan == "en")
                result = table.enus;
            else if (lan == "de")
                result = table.de;
            else if (lan == "es")
                result = table.es;
            else if (lan == "fr")
                result = table.fr;
            else if (lan == "pt")
                result = table.pt;
            else if (lan == "ru")
                result = table.ru;
            else if (lan == "tr")
                result = table.tr;
            else if (lan == "th")
                result = table.th;
            else if (lan == "it")
                result = table.it;
            else if (lan == "jp")
                result = table.ja;
            else if (lan == "ar")
                result = RTL(table.ar);
            else if (lan == "vn")  //베트남어
                result = table.vn;
            else if (lan == "ia")  //인니어
                result = table.ia;
            else if (lan == "zhcn")  //중국-간체
                result = table.zhcn;
            else if (lan == "zhtw") //번체
                result = table.zhtw;
        }
        else
        {
            // A missing entry falls back to the id itself. A found entry with an unlisted language
            // code leaves result null.
            result = id;
        }
        return result;
    }


    static bool IsArabic(int ch)
    {
        //reference: https://en.wikipedia.org/wiki/Arabic_(Unicode_block)
        //reference: https://en.wikipedia.org/wiki/Arabic_Presentation_Forms-B
        if ((ch >= 0x0600 && ch <= 0x06FF) || (ch >= 0xFB50 && ch <= 0xFDFF) || (ch >= 0xFE70 && ch <= 0xFEFF))
        {
            return true;
        }
        return false;
    }


    public static string RTL(string inputString)
    {
        string res = string.Empty;

        int i = inputString.Length - 1;
        while (i >= 0)
        {
            // Arabic characters are appended one at a time from the end, which reverses them,
            // while each run of other characters is copied in its original order.
            while (i >= 0 && IsArabic(inputString[i]))
            {
                res += inputString[i--];
            }

            int st = 0;
            // Empty loop body: counts how many non-Arabic characters run back from i.
            for (st = 0; i - st >= 0 && (!IsArabic(inputString[i - st])); st++) ;

            if (st > 0)
            {
                // Example: two Arabic letters, written here as A and B, followed by "12" give
                // "12BA". An empty input returns an empty string.
                res += inputString.Substring(i - st + 1, st);
                i -= st;
            }
        }

        return res;
    }

    public static string ToStringValueIngameText(string id, int value)
    {
        sb.Remove(0, sb.Length);
        // The looked-up text is the format string, so its {0} receives value. A null text makes
        // AppendFormat throw.
        sb.AppendFormat(GetIngameText(id), value);
        return sb.ToString();
    }

    public static string ToStringValueIngameText(string id, string value)
    {
        sb.Remove(0, sb.Length);
        sb.AppendFormat(GetIngameText(id), value);
        return sb.ToString();
    }

    public static string ToStringValueIngameText(string id, float value)
    {
        sb.Remove(0, sb.Length);
        sb.AppendFormat(GetIngameText(id), value);
        return sb.ToString();
    }

    public static string ToStringCostIngameText(string id, int cost)
    {
        string costType = ToStringCostType(cost);
        sb.Remove(0, sb.Length);
        sb.AppendFormat(GetIngameText(id), costType);
        return sb.ToString();
    }

    public static string ToStringCostType(int cost)
    {
        // N0 adds group separators and no decimals for the current culture; for example, 1234567
        // becomes "1,234,567" under en-US.
        return cost.ToString("N0", CultureInfo.CurrentCulture);
    }

    //분:초(08:22)
    public static string ToStringTimeMinSec(TimeSpan tspan)
    {
        sb.Remove(0, sb.Length);
        // Total minutes are used so hours fold into minutes: 1 h 5 m 3 s gives "65:03".
        sb.AppendFormat("{0:00}:{1:00}", (int)tspan.TotalMinutes, tspan.Seconds);
        return sb.ToString();
    }
    public static string ToStringTimeMinSecMS(TimeSpan tspan)
    {
        sb.Remove(0, sb.Length);
        sb.AppendFormat("{0:00}m {1:00}s", (int)tspan.TotalMinutes, tspan.Seconds);
        return sb.ToString();
    }

    public static string ToStringTimeHourMinSec(TimeSpan tspan)
    {
        sb.Remove(0, sb.Length);
        sb.AppendFormat("{0:00}:{1:00}:{2:00}", (int)tspan.TotalHours, tspan.Minutes, tspan.Seconds);
        return sb.ToString();
    }

    public static string ToStringMinSecMilliSec(TimeSpan tspan)
    {
        sb.Remove(0, sb.Length);
        // Minutes here wrap at each hour, and milliseconds print with at least two digits: 5 ms
        // gives "05" and 123 ms gives "123".
        sb.AppendFormat("{0:D2}:{1:D2}:{2:00}", tspan.Minutes, tspan.Seconds, tspan.Milliseconds);
        return sb.ToString();
    }

    public static string ToStringTimeHourMinHM(TimeSpan tspan)
    {
        sb.Remove(0, sb.Length);
        sb.AppendFormat("{0:00}h {1:00}m", (int)tspan.TotalHours, tspan.Minutes);
        return sb.ToString();
    }

    public static string ToStringTimeDayHour(TimeSpan tspan)
    {
        sb.Remove(0, sb.Length);
        // Days are not padded while hours are: 1 day 3 hours gives "1d 03h".
        sb.AppendFormat("{0}d {1:00}h", (int)tspan.TotalDays, tspan.Hours);
        return sb.ToString();
    }

    public static string ToStringTimeHourMin(TimeSpan tspan)
    {
        sb.Remove(0, sb.Length);
        sb.AppendFormat("{0:00}:{1:00}", (int)tspan.TotalHours, tspan.Minutes);
        return sb.ToString();
    }

    public static string ToStringTimeHourMinSec(int totalsec)
    {
        // Example: 3725 seconds gives min 62, hour 1, sec 5, then min 2, so "01:02:05". Hours
        // beyond 99 print in full.
        int min = totalsec / 60;
        int hour = min / 60;
        int sec = totalsec % 60;
        min %= 60;

        sb.Remove(0, sb.Length);
        sb.AppendFormat("{0:00}:{1:00}:{2:00}", hour, min, sec);

        return sb.ToString();
    }
}
