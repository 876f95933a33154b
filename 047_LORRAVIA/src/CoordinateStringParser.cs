using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LORRAVIA
{
    public static class CoordinateStringParser
    {
        public static bool ParseRatioCoordinates(string text, ref double ratio, ref double length)
        {
            string flag = CoordinateInputCommands.GetCoordinateModeFlag(CoordinateInputCommands.eRegCoordinatesMode
                .RATIO);
            // Every occurrence of the flag is removed, so the text is accepted with or without its
            // leading flag.
            text = text.Replace(flag, "");
            int sepIdx = text.IndexOf(':');
            if (sepIdx != -1)
            {
                var rise_text = text.Substring(0, sepIdx);
                var run_text = text.Substring(sepIdx + 1, text.Length - sepIdx - 1);
                // The text after the colon holds the run and the distance, e.g. "1:2,5" gives rise
                // 1, run 2, length 5 and ratio 0.5.
                string[] tokens = CoordinateStringParser.ParseText(run_text);
                run_text = tokens?.First();
                string dist_text = tokens?.Last();
                try
                {
                    double rise = Convert.ToDouble(rise_text);
                    double run = Convert.ToDouble(run_text);
                    length = Convert.ToDouble(dist_text);
                    // A zero run would make the ratio infinite or undefined, so it is reported as
                    // a failure.
                    if (Math.Abs(run) > double.Epsilon)
                    {
                        ratio = rise / run;
                    }
                    else
                    {
                        return false;
                    }

                    return true;
                }
                catch
                {
                }

                return false;
            }

            return false;
        }

        public static bool ParsePolarCoordinates(string text, ref double r, ref double angle_deg)
        {
            string flag = CoordinateInputCommands.GetCoordinateModeFlag(CoordinateInputCommands.eRegCoordinatesMode
                .DIST_ANGLE);
            text = text.Replace(flag, "");
            string[] tokens = CoordinateStringParser.ParseText(text);
            try
            {
                // The first token is the distance and the last is the angle; with a single token
                // such as "10", both become 10.
                r = Convert.ToDouble(tokens?.First());
                angle_deg = Convert.ToDouble(tokens?.Last());
                return true;
            }
            catch
            {
            }

            return false;
        }

        public static string[] ParseText(string text)
        {
            // Adjacent separators yield empty tokens: "3, 4" splits into "3", "" and "4".
            char[] splits = new char[] {' ', ','};
            var tokens = text.Split(splits);
            return tokens;
        }

        public static bool ParseCoordinates(string text, out Point returnPt)
        {
            returnPt = new Point();

            var tokens = CoordinateStringParser.ParseText(text);
            if (tokens.Length >= 2)
            {
                List<double> nums = new List<double>(2);

                for (var i = 0; i < tokens.Length; i++)
                {
                    try
                    {
                        // Tokens that fail to convert, such as the empty ones from ParseText, are
                        // skipped, so "3, 4" still yields (3,4); any numbers after the first two
                        // are ignored.
                        double number = Convert.ToDouble(tokens[i]);
                        nums.Add(number);
                    }
                    catch
                    {
                    }

                    // if we have 2 valid numbers, convert to point and return
                    if (nums.Count >= 2)
                    {
                        returnPt.X = nums[0];
                        returnPt.Y = nums[1];
                        return true;
                    }
                }
            }

            return false;
        }

        public static Point ParseCoordinates(string text)
        {
            Point newPt;
            // On failure both coordinates become NaN, which callers can test for in place of a
            // return flag.
            if (!ParseCoordinates(text, out newPt))
            {
                newPt.X = double.NaN;
                newPt.Y = double.NaN;
            }

            return newPt;
        }
    }
}
