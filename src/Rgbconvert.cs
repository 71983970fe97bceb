/*
 * Reads lines of three space-separated numbers from a file, replaces each colour with its
 * complementary colour, and rewrites the file with the results followed by ":". Each colour is
 * converted from RGB to HSB, its hue is rotated by 180 degrees, and it is converted back, keeping
 * saturation and brightness. The conversions work on any component scale, because brightness is
 * simply the largest component.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace TorbeRel
{
    class Rgbconvert
    {
        
        internal struct RGB
        {
            internal double R, G, B;
        }

        internal struct HSB
        {
            internal double H, S, B;
        }

        public Rgbconvert(string file)
        {
            char[] separators = { ' ' };
            Regex regex = new Regex(@"[ ]{2,}");

            List<RGB> newlist = new List<RGB>();

            using (StreamReader reader = new StreamReader(file))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Runs of spaces collapse to one so that Split returns one field per value.
                    line = regex.Replace(line.Trim(), " ");
                    string[] fields = line.Split(separators);

                    // Fields after the third are ignored, and a line with fewer than three fields
                    // throws.
                    RGB color = GetContrast(Convert.ToDouble(fields[0]), Convert.ToDouble(fields[1]), Convert.ToDouble(fields[2]));
                    newlist.Add(color);

                }
            }
            // The writer opens only after the reader is disposed, because both use the same file.
            StreamWriter writer = new StreamWriter(file);
            foreach (RGB item in newlist)
            {
                writer.WriteLine("{0} {1} {2}", item.R, item.G, item.B);
            }
            writer.WriteLine(":");
            writer.Close();
        }

        internal static RGB GetContrast(double red, double green, double blue)
        {
            RGB color = new RGB();
            color.R = red;
            color.G = green;
            color.B = blue;
            HSB hsb = ConvertToHSB(color);

            // Keeps the hue within [0, 360): 30 becomes 210 and 200 becomes 20.
            if (hsb.H < 180)
            {
                hsb.H += 180;
            }
            else
            {
                hsb.H -= 180;
            }
            color = ConvertToRGB(hsb);
            return color;
        }

        internal static RGB ConvertToRGB(HSB hsb)
        {
            // C is the largest component minus the smallest, and X is the middle one before m is
            // added. For H=210, S=1, B=1: hp=3.5, X=0.5, the branch 3 to 4 sets G1=0.5 and B1=1,
            // and m=0, giving (0, 0.5, 1).
            double C = hsb.S * hsb.B;
            double hp = hsb.H / 60;
            double X = C * (1 - Math.Abs(hp % 2 - 1));
            double R1 = 0, G1 = 0, B1 = 0;
            // A hue outside [0, 6] matches no branch, which leaves a grey equal to m.
            if (hp >= 0 && hp < 1) { R1 = C; G1 = X; } else if (hp >= 1 && hp < 2) { R1 = X; G1 = C; } else if (hp >= 2 && hp < 3) { G1 = C; B1 = X; } else if (hp >= 3 && hp < 4) { G1 = X; B1 = C; } else if (hp >= 4 && hp < 5) { R1 = X; B1 = C; } else if (hp >= 5 && hp <= 6) { R1 = C; B1 = X; }
            var m = hsb.B - C;
            RGB rgb = new RGB();
            rgb.R = R1 + m; rgb.G = G1 + m; rgb.B = B1 + m;

            return rgb;
        }

        internal static HSB ConvertToHSB(RGB rgb)
        {
            double r = rgb.R;
            double g = rgb.G;
            double b = rgb.B;

            double max = Max(r, g, b);
            double min = Min(r, g, b);
            double chroma = max - min;
            double hue1 = 0;

            // A grey has chroma 0, so it keeps hue 0 and saturation 0 and avoids dividing by zero.
            if (chroma != 0)
            {
                if (max == r)
                {
                    // With red largest, hue1 lies between -1 and 1, and negatives wrap by 360
                    // below. For example, (1, 0.5, 0) gives hue1 0.5, which is 30 degrees, with
                    // S=1 and B=1.
                    hue1 = (g - b) / chroma;
                }
                else if (max == g)
                {
                    hue1 = (((b - r) / chroma) + 2);
                }
                else
                {
                    hue1 = (((r - g) / chroma) + 4);
                }
            }

            double hue2 = hue1 * 60;
            if (hue2 < 0)
            {
                hue2 += 360;
            }

            double brightness = max;
            double saturation = 0;
            if (chroma != 0)
            {
                saturation = chroma / brightness;
            }

            return new HSB { H = hue2, S = saturation, B = brightness };
        }

        private static double Max(double d1, double d2, double d3)
        {
            if (d1 > d2)
                return Math.Max(d1, d3);
            return Math.Max(d2, d3);
        }

        private static double Min(double d1, double d2, double d3)
        {
            if (d1 < d2)
                return Math.Min(d1, d3);
            return Math.Min(d2, d3);

        }
    }
}
