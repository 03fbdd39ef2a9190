/*
 * Names a color by finding the closest entry in a list loaded from the names text resource. The
 * first ColorNamer to be enabled becomes a static instance and loads the list; any later one
 * removes itself, and the static GetName passes colors to that instance. Each entry keeps its hex
 * string, its RGB scaled to 0 to 255, and its hue, saturation and value scaled the same way, so a
 * lookup can compare in both spaces.
 */
using System.Collections.Generic;
using UnityEngine;
[System.Serializable]
public class ColorNameList
{
    public List<List<string>> names;
}

public class ColorNamer : MonoBehaviour
{
    private static ColorNamer instance;

    private List<CachedColorName> m_list;

    /// <summary>
    /// Each line of the "names" resource is read as hex and a name separated by "__". A line with
    /// no "__", such as a trailing blank line, is skipped.
    /// </summary>
    public void LoadNames()
    {
        TextAsset nameFile = Resources.Load<TextAsset>("names");

        string[] nameData = nameFile.text.Split(new string[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.None);
        Debug.Log(nameData);
        m_list = new List<CachedColorName>();

        foreach(var toParse in nameData)
        {
            var splat = toParse.Split(new string[]{ "__" }, System.StringSplitOptions.None);
            if (splat.Length < 2) continue;
            Color trunc;
            ColorUtility.TryParseHtmlString("#"+splat[0], out trunc);

            float h, s, v;
            Color.RGBToHSV(trunc, out h, out s, out v);
            
            // RGB and HSV are both multiplied by 255 here and are not rounded, unlike the query
            // color in getName.
            m_list.Add(new CachedColorName { rgb = new Vector3(trunc.r,trunc.g,trunc.b)*255f,hsl = new Vector3(h,s,v)*255f , name = splat[1], hexstring = splat[0] });
        }
    }

    private void OnEnable()
    {
        // Only the first instance loads the list; a later one destroys just this component, not
        // its GameObject.
        if (instance == null)
        {
            instance = this;
            LoadNames();
        }
        else
            GameObject.Destroy(this);
    }

    public static string GetName(Color color)
    {
        if (instance != null)
            return instance.getName(color);
        return "NOT INITIALIZED";
    }

    private string getName(Color color)
    {
        int r = Mathf.RoundToInt(color.r*255f);
        int g = Mathf.RoundToInt(color.g * 255f);
        int b = Mathf.RoundToInt(color.b * 255f);
        float h, s, v;
        Color.RGBToHSV(color, out h, out s, out v);
        // Hue, saturation and value are each scaled to 0 to 255. Hue goes round, so h 0.99 and
        // h 0.01 come out about 5 apart.
        int hh = Mathf.RoundToInt(h * 255);
        int ss = Mathf.RoundToInt(s * 255);
        int vv = Mathf.RoundToInt(v * 255);


        float di = 0f;
        float dii = 0f;
        float w = 0f;
        
        int best = -1;
        float best_dist = -1f;
        string hex = ColorUtility.ToHtmlStringRGB(color);
        for(int i = 0; i < m_list.Count; i++)
        {

            if (hex == "#"+m_list[i].hexstring)
            {
                return m_list[i].name;
            }
            
            float rd = r - m_list[i].rgb.x;
            float gd = g - m_list[i].rgb.y;
            float bd = b - m_list[i].rgb.z;
            // Example: query (255,0,0) against entry (250,0,0) gives 25 here. Hue and saturation
            // match and value differs by 5, which also gives 25, so the score is 25 + 2 × 25 = 75.
            di = Mathf.Pow(rd, 2) + Mathf.Pow(gd, 2) + Mathf.Pow(bd, 2);
            
            float hd = Mathf.Abs(hh - m_list[i].hsl.x);
            hd = Mathf.Min(hd, 255 - hd);
            float sd = ss - m_list[i].hsl.y;
            float vd = vv-m_list[i].hsl.z;
            dii = Mathf.Pow(hd, 2) + Mathf.Pow(sd, 2) + Mathf.Pow(vd, 2);

            w = di + dii * 2; // <- WEIGHT for hue vs. RGB

            // Strict greater-than keeps the earlier entry on a tie. best_dist starts at -1 to mark
            // that there is no candidate yet.
            if (best_dist < 0 || best_dist > w)
            {
                best_dist = w;
                best = i;
            }
        }
        // An empty list leaves best at -1.
        return best < 0 ? "Invalid Color: "+ color : m_list[best].name;
    }
}
