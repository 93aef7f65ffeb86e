/*
 * Parses one cutscene script line into text boxes and optional choices, splitting only on
 * separators that fall outside double quotes. The constructor splits the rest of the line on '=',
 * turns the left part into quote-aware comma-separated text boxes with line breaks and quotes
 * removed, and, when there is exactly one '=', turns the right part into a reversed choice list.
 * The static helpers do the splitting and line-break removal.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using NowherePatrol.Engine;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine.graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;


namespace NowherePatrol.Entities
{
    public struct letterArg
    {
        public Func<object, string, object> func;
        public string value;

        public letterArg(Func<object, string, object> func, string value)
        {
            this.func = func;
            this.value = value;
        }
    }

    public struct Line
    {
        public string[] textBoxes, variables, choices;
        public string branch;

        //choices[ Text1 , Branch1 , Text2 , Branch2 ]
        public Line(string branch, string[] variables, string restOfLine)
        {
            this.branch = branch;
            this.variables = variables;

            this.textBoxes = null;
            this.choices = null;

            // With a null branch, textBoxes and choices both stay null.
            if (branch == null)
                return;

            // The lookahead matches only an '=' followed by an even number of quotes up to the
            // end, so an '=' inside a quoted string does not split.
            string[] values = equalSplit(restOfLine); //[text1, text2, text3]=[choices...] 

            string textboxes = values[0];

            textBoxes = removeLineBreaks(textboxes.Split(','));
            textBoxes = removeLineBreaks(System.Text.RegularExpressions.Regex.Split(values[0], ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)"));

            
            // The choice side is split on every comma without quote awareness, and only its last
            // entry has line breaks removed.
            if (values.Length == 2)
            {
                string c = removeSpacesUntil(values[1]);
                choices = c.Split(',');
                choices[choices.Length - 1] = choices[choices.Length - 1].Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
                // For "\"Hi\",\"Bye\"=Yes,b1,No,b2", textBoxes becomes [Hi, Bye] and choices
                // becomes [b2, No, b1, Yes].
                Array.Reverse(choices);
            }
            else
                choices = null;

            //clean up textboxes
            for (int i = 0; i < textBoxes.Length; i++)
                textBoxes[i] = textBoxes[i].Replace("\"", "");

        }

        public static string[] removeLineBreaks(string[] s)
        {
            string nil = "";
            for (int i = 0; i < s.Length; i++)
            {
                s[i] = s[i].Replace("\r\n", nil).Replace("\n", nil).Replace("\r", nil);
            }
            return s;
        }
        public static string removeLineBreaks(string s)
        {
            string nil = "";
            return s.Replace("\r\n", nil).Replace("\n", nil).Replace("\r", nil);
        }

        /// <summary>
        /// Drops the leading spaces by finding the first non-space character, whose first IndexOf
        /// is its position because only spaces precede it; a string of all spaces is returned
        /// unchanged.
        /// </summary>
        public string removeSpacesUntil(string s)
        {
            int ascii = 0;

            char c;
            foreach (var cha in s)
                if (cha != ' ')
                {
                    c = cha;
                    ascii = s.IndexOf(c);
                    break;
                }
            return s.Substring(ascii, s.Length - ascii);
        }

        public static string[] equalSplit(string s)
        {
            return System.Text.RegularExpressions.Regex.Split(s, "\\=(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
        }
        public static string[] colonSplit(string s)
        {
            return System.Text.RegularExpressions.Regex.Split(s, "\\:(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
        }

    }
}
