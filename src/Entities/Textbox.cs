/*
 * Turns a dialogue script into branching lists of lines and plays them as typewritten text boxes
 * with selectable choices. The constructors store the script and call _Textbox, which parses it
 * through InitializeParse and parseBlock into formattedBlock, keyed by branch name, with "trunk"
 * as the first branch. Each frame, update first steps through the speech chunks of the current
 * line, then through the lines of the branch, and then either builds choice sprites or jumps to a
 * forced branch. Meanwhile render draws the newest box and the choice list. Line variables such as
 * name, person and align are applied to the newest BoxEntry, and destroy hands control back and
 * runs callBack.
 */
namespace NowherePatrol.Entities {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Key = Microsoft.Xna.Framework.Input.Keys;

    using Engine;
    using Engine.graphics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    /// <summary>
    /// Pairs a displayed speaker name with a frame number; the People table maps lowercase person
    /// keys to these values.
    /// </summary>
    public struct Identity {
        public string Name;
        public int    Frame;

        public Identity(string Name, int Frame) {
            this.Name = Name;
            this.Frame = Frame;
        }
    }

    public class Textbox : Entity {
        List<Line>                       lineList;
        Dictionary<string, string>       choices;
        Dictionary<string, int>          choiceLineIndexes;

        Dictionary<string, List<Line>>   formattedBlock;
        Spritemap font;
        public Entity parent = null;

        Image frame;
        /// <summary>
        /// Sentinel that parseLine returns for lines that produce no dialogue; parseBlock compares
        /// against it with Equals and drops those lines.
        /// </summary>
        public static Line EMPTY = new Line(null, null, null);

        int lineIndex;
        SpriteText text;
        Dictionary<string, int> portraits;
        Dictionary<string, Identity> People;
        /// <summary>
        /// Static, so the last "choice" variable read by any Textbox stays readable by other code
        /// after the box is gone.
        /// </summary>
        public static DialogChoice    Choice      = DialogChoice.none;
        List<BoxEntry> TextBoxes;
        /// <summary>
        /// Static name label shared by all instances; each _Textbox call replaces it with a fresh
        /// SpriteText.
        /// </summary>
        public static SpriteText displayNameImage = null;

        /// <summary>
        /// Must run before update, because update indexes formattedBlock. Each call rebuilds the
        /// line, choice and branch tables, but Macros is kept.
        /// </summary>
        public void InitializeParse(string textBlock) {
            this.lineList                = new List<Line>();
            this.choices                 = new Dictionary<string, string>();
            this.choiceLineIndexes       = new Dictionary<string, int>();

            this.formattedBlock          = new Dictionary<string, List<Line>>();
            
            this.parseBlock(textBlock);
        }

        /// <summary>
        /// Deletes every space that has an even number of double quotes between it and the end of
        /// the string. Spaces inside quoted text survive and all others go, so NAME = Bob: "hi
        /// there" becomes NAME=Bob:"hi there".
        /// </summary>
        public static string removeSpaces(string s) {
            return System.Text.RegularExpressions.Regex.Replace(s, @"[\ ]       # Match a space (brackets for legibility)
                (?=          # Assert that the string after the current position matches...
                 [^""]*      # any non-quote characters
                 (?:         # followed by...
                  ""[^""]*   # one quote, followed by 0+ non-quotes
                  ""[^""]*   # a second quote and 0+ non-quotes
                 )*          # any number of times, ensuring an even number of quotes
                $            # until the end of the string
                )            # End of lookahead", "", System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace);
        }

        /// <summary>
        /// Rewrites the array in place and returns that same array; null passes straight through.
        /// </summary>
        public static string[] removeSpaces(string[] s) {
            if (s == null) return null;
            for (int i = 0; i < s.Length; i++) s[i] = removeSpaces(s[i]);

            return s;

        }

        private void parseBlock(string s) {
            // Spaces are stripped from the whole block at once, so quote parity is counted across
            // lines, not line by line.
            s = removeSpaces(s);
            string[] blocks = s.Split('\n');

            // Lines before the first "-" header belong to "trunk", which is added even if it ends
            // up with no lines.
            string branch = "trunk";
            this.formattedBlock.Add(branch, new List<Line>());

            for (int i = 0; i < blocks.Length; i++)
            {
                string Text = blocks[i];
                // Blank lines and one-character lines, such as a lone carriage return left by the
                // split, are skipped.
                if (Text.Length <= 1) continue;

                string t = string.Copy(Text);

                // A '-' line opens a new branch. The first part from Line.equalSplit, with dashes
                // removed, becomes the branch name, and every following line goes into that
                // branch. The second part, with quotes removed, is stored in choices as the label
                // shown when the branch is offered. A repeated branch name makes Dictionary.Add
                // throw.
                if (t[0] == '-')
                {
                    string[] split = Line.equalSplit(Text);
                    split[0] = split[0].Replace("-", string.Empty);
                    branch = split[0];
                    this.choices.Add(branch, split[1].Replace("\"", string.Empty));
                    this.choiceLineIndexes.Add(branch, (int)i);
                    continue;
                }

                if (t[0] == '#')
                {
                    // A line containing "##" substitutes each macro defined so far into the whole
                    // block, replacing "^key" in its lowercase or uppercase form. It then
                    // re-splits blocks, so the loop resumes at the same index on the substituted
                    // lines.
                    if (t.Contains("##")) { 
                        foreach (string key in Macros.Keys) {
                            s = s.Replace("^" + key.ToLower(), Macros[key]).Replace("^" + key.ToUpper(), Macros[key]);
                        }
                        blocks = s.Split('\n');
                    } else { 
                        // Otherwise the line defines a macro. For #hero#Panda the split yields "",
                        // "hero", "Panda", so the key is "hero" and the value is "Panda". Defining
                        // the same key twice throws.
                        string[] Macro = Line.removeLineBreaks(Text).Split('#');
                        this.Macros.Add(Macro[1].ToLower(), Macro[2]);
                    }
                    continue;
                }

                // Branch lists are created lazily, so a header with no lines after it gets no
                // entry; update treats choosing such a branch as the end of the dialogue.
                if (!this.formattedBlock.ContainsKey(branch)) this.formattedBlock.Add(branch, new List<Line>());
                Line l = parseLine(branch, Text);
                if (!l.Equals(EMPTY)) this.formattedBlock[branch].Add(l);
                
            }
        }

        private Line parseLine(string branch, string line) {
            // A '$' line is metadata. With '$' and line breaks removed, it is split on '=' and
            // passed to the parent's InputMeta; with no parent it is only logged. It never becomes
            // a dialogue line.
            if (line[0] == '$') { 
               if (parent == null) Console.WriteLine("RAEAAPE");
               else this.parent.InputMeta(Line.removeLineBreaks(line).Replace("$", string.Empty).Split('='));
               return EMPTY;
            }

            // One part from colonSplit means text only; two parts mean a comma-separated variable
            // list followed by the text.
            string[] l = Line.colonSplit(line);

            Line? o = null;
            switch (l.Length) {
                case 1:
                    o = new Line(branch, null, l[0]);
                    break;
                case 2:
                    o = new Line(branch, l[0].Split(','), l[1]);
                    break;
            }

            
            // Any other part count leaves o null, and reading Value then throws
            // InvalidOperationException.
            return o.Value;
        }

        private string branch     = "trunk";
        private string textBlock  = "";
        private string __textBlock = @"""[shake]big[/][delay=.25]...[/] [size=2]FAT[/][delay=.30]...[/] bear stack.""
NAME=Panda,image=panda:""[rainbow,wave]I'm so fucking[/] [rainbow,wave,font=OldWizard]gay[/] [rainbow,wave]please help me.[/]"" ";


        // Used as documentation
        private string _textBlock = @"NAME=Debug:""[rainbow]Hello. I'm testing my dialog system. So far so good.[/]"",""You know[delay=.25]...[/] Many people discouraged me against doing this."",""[size=2]But![/][delay=1.5] [/]isn't it great?"" = 1,bully_choice
-1 = ""I would have to [color=green]agree[/].""
IMAGE=happy_placeholder:""Since you agree I'll change the portrait to a [wave]happy[/] doodle I made earlier."",""But now I'll [font=OldWizard]take[/] you to a branch that will illustrate a [wave]tricky[/] thing."" = !forcedbranchchanging
-bully_choice = ""I'm [c=red]unimpressed[/].""
Image=angry_placeholder:""[shake,color=red,size=2,delay=.25]EEEEEEEEEEH?![/]""
Image=happy_placeholder:""I think it's [color=blue]cool[/] though![delay=1][/] [rainbow]Really really cool![/]""
""Now let's cram a ton of choices in here."" = a,b,c,d,e

-a = ""Dude no!""
-b = ""Look what you did dude.""
-c = ""There's way too many choices!""
-d = ""Some don't even lead to anything.""
-e = ""I'm so [color=yellow]pissed[/] at [size=2]you[/] right now.""
""It looks like that works. I'm amazed with myself."",""[font=Tetrimino]Glitchy Font[/] I got a [font=TallPix]bunch[/] of fonts at my disposal."",""I'll find some more later."",""Anyway... that's about it as far as tests go. I'm done with this for now."",""Now I'll actually work on [shake,wave,rainbow]gameplay[/]."" = goodbyeorwhatever

-goodbyeorwhatever = ""That's [wave,rainbow]all[/] folks~""
-forcedbranchchanging = ""You won't see this text""
""Anyway I'll present you with 3 choices."","" The third will take you out of this loop. The first two will take you back here."" = test1,test2,bully_choice
-test1 = ""Lol""
""So yeah there's this."" = !forcedbranchchanging
-test2 = ""K""
""Then there's this if you're interested."" = !forcedbranchchanging

";
        /// <summary>
        /// Keyed by lowercase names; filled by '#' definition lines and applied by "##" lines.
        /// </summary>
        private Dictionary<string, string> Macros = new Dictionary<string, string>();
        private string fontOrder  = @"#$%^'()*+,-0123456789!?./ ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

        /// <summary>
        /// When true, update switches global controls to disabled and destroy switches them back to
        /// enabled; both leave the cutscene state untouched.
        /// </summary>
        public bool          LockControls = true;
        static Func<string, string[]> te;

        public Textbox() {
            this._Textbox();
        }

        public Textbox(string text, Entity parent) {
            this.parent   = parent;
            this.textBlock = text;
            this._Textbox();
        }

        public Textbox(string text) {
            this.textBlock = text;
            this._Textbox();
        }


        /// <summary>
        /// Shared constructor body. It parses textBlock before loading anything else, so the
        /// parameterless constructor parses an empty block and leaves trunk with no lines.
        /// </summary>
        public void _Textbox() {

            this.InitializeParse(this.textBlock);

            this.font      = new Spritemap(Game1.Request<Texture2D>("graphics/ui/textbox/font"), 6, 10);
            this.frame     = new Image(Game1.Request<Texture2D>("graphics/ui/textbox/frame"));

            this.portraits = new Dictionary<string, int>() { {"default", 0}, {"checkers", 1}, {"garbanzo", 2}, {"lumpy", 3} };
            // changeLineVariables looks these up by lowercase key, so a person variable naming a
            // key missing here throws KeyNotFoundException.
            this.People    = new Dictionary<string, Identity>() {{"default", new Identity("?", 2)}, {"null", new Identity("---", 0)}, {"checkers", new Identity("checkers", 2)}, {"owl", new Identity("humphrey", 5)}, {"test", new Identity("abc xyz 123", 0)}, {"banzo", new Identity("garbanzo", 4)}};

            this.TextBoxes = new List<BoxEntry>();

            this.layer     = -999;

            this.text = new SpriteText(Global.fontHelvetiPixel);
            this.text.mute = false;

            // Replacing the static label resets the name that any other Textbox shows.
            displayNameImage = new SpriteText(Global.fontPixelEmulator);
        }

        /// <summary>
        /// index is the speech chunk shown from que, and choice is the highlighted option in
        /// choiceGraphics.
        /// </summary>
        int           index      = 0;
        int           choice     = 0;
        /// <summary>
        /// que stays null until the first update, which is how update detects its first frame and
        /// how render skips drawing.
        /// </summary>
        string[]      que        = null;
        float         w          = 0f;
        /// <summary>
        /// Non-null only while a choice menu is shown; update uses that to decide whether a confirm
        /// press selects a branch.
        /// </summary>
        SpriteText[]  choiceGraphics = null;
        Vector2       choicePos  = new Vector2();
        bool          portraitVisible = false;
        string    displayName    = "";
        public Action callBack = null;
        static float ws = 0.6f;

        string person = "default";

        static List<string> activatedFunctions = new List<string>();

        public override void render(SpriteBatch spritebatch) {
            base.render(spritebatch);

            if (que != null) {
                // Anchored half a screen width right of the camera's top-left corner and 24 px
                // below it.
                Vector2 start = new Vector2(Game1.cam.UnCentered.X + Game1.WIDTH / 2, Game1.cam.UnCentered.Y + 24);
                int i = 0;
                int v = TextBoxes.Count;
                // With the break after one pass, only the newest entry is drawn, at offset 0. With
                // Count 3, v becomes 2, TextBoxes[2] renders, and then i reaches 1 and stops the
                // loop.
                while (v-- > Math.Max(0, TextBoxes.Count - 2)) {
                    if (i >= 1) break;

                    BoxEntry nextEntry = TextBoxes[MathHelper.Clamp(v + 1, 0, TextBoxes.Count - 1)];
                   
                    TextBoxes[v].render(spritebatch, start.X, start.Y - (Math.Max(36, TextBoxes[v].Text.height) + 24) * i);
                    

                    i++;
                }


                Vector2 displayPos   = new Vector2(56, 0);
                int     textBoxWidth = 200;

                if (this.portraitVisible) {
                    // The label is filled from displayName only when it is empty; for named lines,
                    // changeLineVariables sets it directly.
                    if (displayNameImage.text == "") displayNameImage.text = this.displayName;
                    displayNameImage.DropShadow = true;
                    textBoxWidth -= 50;
                } else {
                    displayPos *= 0;
                }

                // Moves the baseline to 7/8 of the screen height below the camera top; choice rows
                // stack upward from there.
                start.Y -= 24;
                start.Y += Game1.HEIGHT / 8 * 7;

                if (choiceGraphics != null)
                {
                    int o = 0;

                    choicePos.X = Game1.cam.UnCentered.X;
                    // Each frame the solid highlight bar covers 60% of the remaining distance to
                    // the selected row. From y 100 toward 120 it goes to 112, then 116.8.
                    choicePos.Y = MathHelper.Lerp(choicePos.Y, choiceGraphics[choice].y, 0.6f);

                    Primitives2D.FillRectangle(spritebatch, new Rectangle((int)this.choicePos.X, (int)this.choicePos.Y, Game1.WIDTH, (int)choiceGraphics[0].textSize.Y), Color.Black);
                    start.Y -= 14;
                    foreach (SpriteText choiceRender in choiceGraphics)
                    {
                        Color c = Color.Black;
                        // Alpha 64 out of 255 makes a translucent strip behind every row, under
                        // the solid highlight.
                        c.A = 64;

                        Primitives2D.FillRectangle(spritebatch, new Rectangle((int)this.choicePos.X, (int)choiceRender.y, Game1.WIDTH, (int)choiceGraphics[0].textSize.Y), c);

                        choiceRender.x = Game1.cam.UnCentered.X + Game1.HALFWIDTH;
                        choiceRender.alignment = Align.center;
                        // Each row sits one pixel above the previous one, so choice 0 is lowest
                        // and higher indexes are above it, which matches update where up increases
                        // choice.
                        start.Y -= choiceRender.height; 
                        start.Y -= 1; 
                        choiceRender.y = start.Y;
                        choiceRender.render(spritebatch);
                        if (o == choice) {
                            LiteScripts.renderselected(spritebatch, new Rectangle((int)(choiceRender.x - choiceRender.textSize.X / 2), (int)choiceRender.y, choiceGraphics[choice].width, choiceGraphics[choice].height), Vector2.Zero);
                        }
                       
                        o++;
                    }
                }
            }
        }
        
        /// <summary>
        /// Starts a new box for speech chunk Index. It copies person and alignment from the current
        /// newest entry, so these carry over unless the next changeLineVariables call changes them.
        /// </summary>
        void updateBox(int Index) {
            this.index = Index;
            activatedFunctions.Clear();
            SpriteText word = new SpriteText(Global.fontHelvetiPixel);

            word.text = que[this.index];
            word.w    = 0;
            word.TypeWrite = true;

            TextBoxes.Add(new BoxEntry(current.Person, word, current.Left));
        }

        /// <summary>
        /// Last throws on an empty list, so this relies on update having added the first entry on
        /// its first frame.
        /// </summary>
        BoxEntry current {
            get {
                return TextBoxes.Last();
            }
        }

        /// <summary>
        /// Applies "key=value" variables to the display state and the newest entry. Keys are
        /// case-insensitive, unknown keys are ignored, and a variable with no '=' throws at
        /// variable[rhs]. Callers usually run it after updateBox so person and align land on the
        /// new entry. In the forced-branch path it runs first, and the delayed updateBox copies the
        /// values from the old entry.
        /// </summary>
        void changeLineVariables(Line line) {
            if (line.variables != null) {
                var vars = line.variables.Select(element => element.Split('=')).ToArray();
                string imageTag = "";
                foreach (string[] variable in vars) {
                    int lhs = 0;
                    int rhs = 1;


                    switch (variable[lhs].ToLower()) {
                        case "image":
                            imageTag = variable[rhs].ToLower();
                            break;

                        case "name":
                            // "none" sets the N/A placeholder without touching displayNameImage,
                            // so the previous name label stays as it was.
                            if (variable[rhs].ToLower() == "none") {
                                this.displayName = "N/A";
                            } else { 
                                this.displayName  = variable[rhs];
                                displayNameImage.text = this.displayName;
                            }
                            break;

                        case "person":
                            current.Person = this.People[variable[rhs].ToLower()];
                            break;

                        case "align":
                            current.Left   = (variable[rhs].ToLower() == "left");
                            break;

                        case "choice":
                            // Throws ArgumentException when the lowercased value is not a
                            // DialogChoice name.
                            Choice = (DialogChoice)DialogChoice.Parse(typeof(DialogChoice), variable[rhs].ToLower());
                            break;
                    }
                }

                // The portrait is hidden only when name and image are both none. Any other image
                // value shows it, including no image variable at all (imageTag ""), so NAME=none
                // alone still shows the portrait.
                if (this.displayName == "N/A" && imageTag == "none") {
                    this.portraitVisible = false;
                } else if (imageTag != "none") {
                    this.portraitVisible = true;
                } else if (imageTag == "none" && this.displayName != "N/A") {
                    this.portraitVisible = true;
                }
            }
        }

        /// <summary>
        /// When set, this replaces the jump button as the advance test; it is polled each frame
        /// once the text has finished.
        /// </summary>
        public Func<bool> Proceed = null;

        public override void update() {
            // Only the cutscene state is left alone, so a cutscene keeps its own control mode.
            if (this.LockControls) if (Global.ENABLE != ControlState.cutscene) Global.ENABLE = ControlState.disabled;

            // First frame: loads que from the current line, adds a left-aligned entry for the
            // default person showing chunk 0, then applies that line's variables.
            if (que == null) {
                this.que = this.formattedBlock[branch][this.lineIndex].textBoxes.ToArray();
                this.TextBoxes.Add(new BoxEntry(this.People["default"], new SpriteText(Global.fontHelvetiPixel), true));
                this.TextBoxes.Last().Text.w         = 0f;
                this.TextBoxes.Last().Text.TypeWrite = true;
                this.TextBoxes.Last().Text.text      = que[this.index];

                Line l = this.formattedBlock[branch][this.lineIndex];
                changeLineVariables(l);
            }


            TextBoxes.Last().update();
            

            // Input is considered only after the newest box has finished typewriting.
            if (TextBoxes.Last().Text.end) {
                // && binds tighter than ||, so the jump press counts only when Proceed is null;
                // otherwise only Proceed's result counts.
                if (Proceed == null && Controls.PressedJump() || Proceed != null && Proceed()) {
                    if (choiceGraphics == null) { // If we don't have choices then go onto the next line / speech chunk.

                        // If the Index isn't has the length of the current queue then...
                        if (!(que.Length - 1 == this.index)) {
                            updateBox(this.index + 1);

                        } else if (!(this.formattedBlock[branch].Count - 1 == this.lineIndex)) { // If there's another line then...
                            // Go onto the next line, display the next queue of speeches, and set the index to 0
                            this.lineIndex += 1;
                            this.que        = this.formattedBlock[branch][this.lineIndex].textBoxes.ToArray();

                            Line l = this.formattedBlock[branch][this.lineIndex];
                            updateBox(0);
                            changeLineVariables(l);
                        } else if (this.formattedBlock[branch][lineIndex].choices != null) {
                            Line l = this.formattedBlock[branch][this.lineIndex];

                            if (l.choices != null) {
                                this.choiceGraphics = new SpriteText[l.choices.Length];
                                for (int i = 0; i < l.choices.Length; i++) {
                                    string s = l.choices[i];

                                    this.choiceGraphics[i] = new SpriteText(Global.fontPixelEmulator);
                                    // If a choice has no matching branch header, the choices
                                    // lookup throws, the catch removes this entity from the world,
                                    // and the loop carries on.
                                    try {
                                        this.choiceGraphics[i].text = Line.removeLineBreaks(this.choices[s.Replace("!", string.Empty)]);
                                    } catch  {
                                        FP.world.remove(this);
                                    }

                                    // A '!' prefix means a forced jump: the branch switches at
                                    // once and no menu appears. The break drops any sprites
                                    // already built, and Alarm adds the new box one frame later.
                                    if (s[0] == '!') {
                                        branch         = l.choices[i].Replace("!", string.Empty);
                                        lineIndex      = 0;
                                        choiceGraphics = null;


                                        this.que = this.formattedBlock[branch][this.lineIndex].textBoxes.ToArray();
                                        changeLineVariables(this.formattedBlock[branch][this.lineIndex]);

                                        Action cum = new Action(() => {
                                            updateBox(0);
                                        });

                                        Alarm.addFromFrames(cum, 1);
                                        break;
                                    }
                                }

                                // Starts on the middle option: 5 choices give 2, 4 give 2, 1 gives
                                // 0.
                                if (choiceGraphics != null) choice = (int)Math.Floor(choiceGraphics.Length / 2f);
                            }
                        } else {
                            // No more chunks, lines or choices, so the dialogue ends; destroy
                            // restores controls and runs callBack.
                            SpriteText.activatedFunctions.Clear();
                            this.destroy();
                        }



                    } else {
                        Line l  = this.formattedBlock[branch][lineIndex];
                        this.lineIndex = 0;
                        this.choiceGraphics = null;
                        branch = l.choices[choice];

                        // An unknown branch, or a header with no lines, ends the dialogue instead
                        // of indexing an empty list.
                        if (!this.formattedBlock.ContainsKey(branch) || this.formattedBlock[branch].Count < 1) {
                            this.destroy();
                            return;
                        }

                        this.que = this.formattedBlock[branch][this.lineIndex].textBoxes.ToArray();
                        l     = this.formattedBlock[branch][this.lineIndex];
                        updateBox(0);
                        changeLineVariables(l);

                    }
                }

                if (this.choiceGraphics != null)
                {
                    if (Input.pressed(Controls.up))
                    {
                        choice += 1;
                    }

                    if (Input.pressed(Controls.down))
                    {
                        choice -= 1;
                    }

                    // C# % keeps the sign, so with 3 choices, down from 0 gives -1 % 3 = -1, which
                    // the next line maps to 2; up from 2 gives 3 % 3 = 0.
                    this.choice %= this.choiceGraphics.Length;
                    this.choice = this.choice < 0 ? this.choiceGraphics.Length - 1 : this.choice;

                }
            }
        }

        public override void destroy() {
            base.destroy();

            // callBack runs after base.destroy, and control is re-enabled only if this box locked
            // it.
            if (this.callBack != null) this.callBack();
            if (this.LockControls) if (Global.ENABLE != ControlState.cutscene) Global.ENABLE = ControlState.enabled;
        }

        public override void removed() {
            base.removed();
        }
    }
}
