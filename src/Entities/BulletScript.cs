/*
 * Compiles a bullet script into parallel per-line tables. First, '@' macro definitions are
 * expanded textually. Then the script is split into lines. For each line, its first word is mapped
 * to an instruction code and the rest of the line becomes its argument text, with bullet-type
 * words turned into numbers. Three integer slots per line hold jump targets, counts and property
 * codes. For do, repeat and for, the slots are linked to the closing brace of the block. Any parse
 * failure is caught in the constructor and shown as a Textbox in FP.world.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NCalc;
using System.Text.RegularExpressions;

namespace NowherePatrol.Entities
{
    /// <summary>
    /// Parses a bullet script into instruction codes and their arguments.
    /// </summary>
    public class BulletScript
    {
        /// <summary>
        /// The other codes come from the verb map: 7 for '{', 8 for '}', 9 for blank or comment
        /// lines, 0 for labels, 11 pause, 12 destroy, 13 override, 14 func.
        /// </summary>
        public int[] instructions; // set 1, do 2, wait 3, waitfor 4, for 5, repeat 6, create 10
        /// <summary>
        /// Each line gets three slots, addressed through varstore, indexstore and donestore. Slots
        /// that are never written stay 0.
        /// </summary>
        public int[,] arginstructions; // means of arg control
        /// <summary>
        /// For set this is the stripped expression. For for and waitfor it is only the first word
        /// after the verb. For every other verb it is the line minus the verb, with type names
        /// replaced by numbers.
        /// </summary>
        public String[] arguments; // for storage, otherwise incorporeal
        public String[] block;
        public String script;
        public String name;
        /// <summary>
        /// Column indexes into arginstructions.
        /// </summary>
        private int varstore = 0;
        private int indexstore = 1;
        private int donestore = 2;
        public BulletScript(String name, String script){
            this.name = name;
            this.script = script;
            block = null;
            instructions = null;
            arguments = null;
            // An unknown verb, a bad int.Parse or a missing token throws here. The arrays are then
            // left partly filled, and the message is only shown in a Textbox.
            try { this.parse(script); }
            catch (Exception e) { FP.world.add(new Textbox(String.Format("\"{0}\"", e.Message))); }
        }
        private void parse(String s) // string control
        {
            int i = 0;
            // A definition only counts if '@' is the first character of the line after tabs are
            // removed. A line that starts with spaces is not a definition.
            if (s.Contains("@"))
            {
                String[] lines = s.Replace("\r", String.Empty).Trim().Replace("\t", String.Empty).Split('\n');
                while(i < lines.Length){
                    if (lines[i] != String.Empty && lines[i][0] == '@') // a little less robust
                    {
                        // Only the first '=' splits name from value. For example, "@spd = 3"
                        // replaces every "$spd" in the script with "3". A definition with no '='
                        // has no val[1] and throws.
                        String replacement = ReplaceFirst(lines[i], "=", "~");
                        String[] val = replacement.Split('~');
                        String tkn = val[0].Replace("@", "$").Trim();
                        s = s.Replace(tkn, val[1].Trim());
                    }
                    i++;
                }                
            }
            // The array indexes of block are the line numbers that the jump targets below refer
            // to.
            block = s.Replace("\r", String.Empty).Trim().Replace("\t", String.Empty).Split('\n'); // say what you will about clean code
            instructions = new int[block.Length];
            arginstructions = new int[block.Length,3];
            arguments = new String[block.Length];
            // "go" is an alias of "do". Comment markers and empty lines map to 9, and the label
            // markers "-" and ":" map to 0.
            Dictionary<String,int> map = new Dictionary<String,int>{
                {"set", 1},
                {"do", 2},
                {"go", 2}, // for preserving back-compat
                {"waitfor", 4},
                {"wait", 3},
                {"for", 5},
                {"repeat", 6},
                {"{", 7},
                {"}", 8},
                {"", 9},
                {"//", 9},
                {"#", 9},
                {"-", 0},
                {":", 0},
                {"pause", 11},
                {"create", 10},
                {"destroy", 12},
                {"override", 13},
                {"func", 14}
            };
            i = 0;
            bool commented = false;
            while (i < block.Length){
                if(block[i].Contains("/*")) commented = true;
                if (block[i].Contains("@") || commented){
                    if(block[i].Contains("*/")) commented = false;
                    i++;
                    continue;
                    
                }
                // Whitespace is collapsed so that splitting on a single space yields clean tokens.
                block[i] = Regex.Replace(block[i], @"\s+", " ");
                String[] args = block[i].Split(' ');
                String verb = block[i].Split(' ')[0];
                // A verb containing ':' (a ":label" line) skips the lookup and keeps code 0.
                if(!verb.Contains(":")){
                    if(map.ContainsKey(verb)){
                        instructions[i] = map[verb];
                    }
                    else{
                        // The reported line number is zero-based.
                        throw new Exception(String.Format("Invalid Instruction on line {0}\n\n{1}", i, block[i]));
                    }
                }
                // Replace removes every occurrence of the verb text, not just the leading one. The
                // order of the chain matters: "bigbit", "bigring" and "nonesolid" are replaced
                // before "bit", "ring" and "none", or they would come out as "big7", "big2" and
                // "12" would never appear.
                if(verb != String.Empty) arguments[i] = block[i].Replace(verb, String.Empty)
                                      .Replace("pellet", 1.ToString())
                                      .Replace("bigbit", 1.ToString())
                                      .Replace("bit", 7.ToString())
                                      .Replace("heart", 7.ToString())
                                      .Replace("bigring", 2.ToString())
                                      .Replace("ring", 2.ToString())
                                      .Replace("laser", 3.ToString())
                                      .Replace("ray", 3.ToString())
                                      .Replace("beam", 10.ToString())
                                      .Replace("flame", 8.ToString())
                                      .Replace("ember", 9.ToString())
                                      .Replace("blade", 4.ToString())
                                      .Replace("sparkle", 5.ToString())
                                      .Replace("pulse", 6.ToString())
                                      .Replace("orb", 16.ToString())
                                      .Replace("nonesolid", 12.ToString())
                                      .Replace("none", 0.ToString())
                                      .Replace("knife", 13.ToString())
                                      .Replace("field", 15.ToString()); // pure evil
                // args[2] is taken from the unreplaced line and names the label. It is looked up
                // as "- name" first, then ":name", giving -1 if neither exists. After removing the
                // verb, arguments[i] starts with a space, so args[1] is the first argument. For
                // example, "create ring shot" stores 2 in donestore and the index of "- shot" in
                // varstore.
                if(verb == "create"){ // a weird case
                    int index = Array.IndexOf(block, "- " + args[2]);
                    if(index <= -1){
                        index = Array.IndexOf(block, ":" + args[2]);
                    }
                    arginstructions[i, varstore] = index;
                    args = arguments[i].Split(' ');
                    arginstructions[i, donestore] = int.Parse(args[1]);
                }
                if(verb == "func"){
                    arginstructions[i, varstore] = int.Parse(block[i].Split(' ')[1]);
                }
                if(verb == "wait"){
                    // The stored count is one more than the written count, so "wait 5" stores 6.
                    arginstructions[i, varstore] = int.Parse(block[i].Split(' ')[1]) + 1;
                }
                if(verb == "waitfor"){
                    arguments[i] = block[i].Split(' ')[1];
                }
                // Each property name found in the arguments sets varstore to its code: direction
                // -1337, speed -1338, hp -1340, type -1339, num -1341. The checks run in order, so
                // the last name matched wins.
                if(verb == "set"){ // special case...
                    string direction = (-1337).ToString();
                    string speed = (-1338).ToString();
                    string type = (-1339).ToString();
                    string hp = (-1340).ToString();
                    string num = (-1341).ToString();
                    
                    string t = ReplaceFirst(arguments[i], "direction", direction);
                    if(t.Contains(direction))
                        arginstructions[i, varstore] = -1337;
                    t = ReplaceFirst(arguments[i], "speed", speed);
                    if(t.Contains(speed))
                        arginstructions[i, varstore] = -1338;
                    t = ReplaceFirst(arguments[i], "hp", hp);
                    if(t.Contains(hp))
                        arginstructions[i, varstore] = -1340;
                    // Radius reuses the speed placeholder, so it gets the same -1338 code as
                    // speed.
                    t = ReplaceFirst(arguments[i], "radius", speed);
                    if(t.Contains(speed))
                        arginstructions[i, varstore] = -1338;
                    t = ReplaceFirst(arguments[i], "type", type);
                    if(t.Contains(type))
                        arginstructions[i, varstore] = -1339;
                    t = ReplaceFirst(arguments[i], "num", num);
                    if(t.Contains(num))
                        arginstructions[i, varstore] = -1341; 
                    // The stored argument loses all its spaces, along with any literal occurrences
                    // of the five codes.
                    arguments[i] = arguments[i].Replace(direction, String.Empty).
                                                Replace(speed, String.Empty).
                                                Replace(type, String.Empty).
                                                Replace(hp, String.Empty).
                                                Replace(num, String.Empty).
                                                Replace(" ", String.Empty);
                }
                // args[1] must be a key of the verb map, or the lookup throws. Its code goes to
                // varstore, and the target label's line goes to indexstore.
                if(verb == "override"){
                    int index = Array.IndexOf(block, "- " + args[2]);
                    if(index <= -1){
                        index = Array.IndexOf(block, ":" + args[2]);
                    }
                    arginstructions[i, varstore] = map[args[1]];
                    arginstructions[i, indexstore] = index;
                }
                if(verb == "do"){
                    int index = Array.IndexOf(block, "- " + args[1]);
                    if(index <= -1){
                        index = Array.IndexOf(block, ":" + args[1]);
                    }
                    // The scan starts at the label line. If the label was not found, index is -1,
                    // and block[-1] throws.
                    int curly = index;
                    arginstructions[i, varstore] = curly; // default
                    int depth = -1;
                    for(int j = curly; j < block.Length; j++){
                        String b = block[j];
                        if(b.Contains("create") || b.Contains("set")){ // cont. create makes sense, perhaps not cont. set
                            arginstructions[j, indexstore] = i; // manage
                        }
                        if(b.Contains("{")){
                            depth += 1;
                        }
                        else if(b.Contains("}")){
                            if(depth != 0){
                                depth -= 1;
                            }
                            else{
                                arginstructions[j, varstore] = i + 1;
                                arginstructions[i, indexstore] = j;
                                break;
                            }
                        }
                    }
                }
                if(verb == "repeat"){
                    // The repeat count goes to varstore. The scan starts on the repeat line
                    // itself, so a brace on that line opens the block.
                    arginstructions[i, varstore] = int.Parse(block[i].Split(' ')[1]);
                    int depth = -1;
                    for(int j = i; j < block.Length; j++){
                        String b = block[j];
                        if(b.Contains("create") || b.Contains("set")){ // cont. create makes sense, perhaps not cont. set
                            arginstructions[j, indexstore] = i; // manage
                        }
                        if(b.Contains("{")){
                            depth += 1;
                        }
                        else if(b.Contains("}")){
                            if(depth != 0){
                                depth -= 1;
                            }
                            else{
                                // The closing brace points back to the repeat line, and the repeat
                                // line points to its closing brace. If no matching brace exists,
                                // neither slot is written.
                                arginstructions[j, varstore] = i;
                                arginstructions[i, indexstore] = j; // we're doing a lot of for this and that
                                break;
                            }
                        }
                    }
                }
                if(verb == "for"){ // probably the least optimal
                    // Only the first word after "for" is kept as the argument. Brace matching then
                    // works exactly as for repeat.
                    arguments[i] = block[i].Split(' ')[1];
                    int depth = -1;
                    for(int j = i; j < block.Length; j++){
                        String b = block[j];
                        // Every line in the block whose text contains "create" or "set" anywhere
                        // gets this line as its owner in indexstore.
                        if(b.Contains("create") || b.Contains("set")){ // cont. create makes sense, perhaps not cont. set
                            arginstructions[j, indexstore] = i; // manage
                        }
                        if(b.Contains("{")){
                            depth += 1;
                        }
                        else if(b.Contains("}")){
                            if(depth != 0){
                                depth -= 1;
                            }
                            else{
                                arginstructions[j, varstore] = i;
                                arginstructions[i, indexstore] = j; // we're doing a lot of for this and that
                                break;
                            }
                        }
                    }
                }
                i++;
            }
        }

        public String ReplaceFirst(string text, string search, string replace)
        {
            // Only the first match is replaced, and the text is returned unchanged if there is
            // none. For example, ReplaceFirst("a=b=c", "=", "~") gives "a~b=c".
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }
    }
}
