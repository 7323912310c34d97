/*
 * Hosts an in-game IMGUI console as a single MonoBehaviour whose Awake stores it in Instance, so
 * the static Print and Clear calls reach its log. Update runs delayed compatibility setup once a
 * few seconds have passed, then ticks several other systems each frame, switching each one off
 * after its first exception. OnGUI always draws health bars and the hit marker, and draws the
 * console window only while IsOpen. DrawWindow handles Enter, Tab and the arrow keys, shows
 * clickable command suggestions and the log, and Submit records the command in a history file
 * before handing it to Commands.Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using Photon.Pun;
using HarmonyLib;
using UnityEngine;

namespace ConsolaCW
{
    public class ConsoleUI : MonoBehaviour
    {
        /// <summary>
        /// Set only through SetOpen, and LateUpdate reads it to keep the cursor free while the
        /// console is shown.
        /// </summary>
        public static bool IsOpen;
        /// <summary>
        /// Print and Clear do nothing while this is still null.
        /// </summary>
        public static ConsoleUI Instance;

        private Vector2 scroll;
        private string input = "";
        /// <summary>
        /// Print keeps this log to the newest 400 entries.
        /// </summary>
        private readonly System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Ordered oldest to newest, with no duplicates, because Submit moves a repeated command to
        /// the end.
        /// </summary>
        private readonly System.Collections.Generic.List<string> history = new System.Collections.Generic.List<string>();
        /// <summary>
        /// -1 means the user is not browsing history; otherwise it indexes into history.
        /// </summary>
        private int historyIndex = -1;
        /// <summary>
        /// Holds the text typed before the first Up press, and is restored when Down moves past the
        /// newest entry.
        /// </summary>
        private string draft = "";
        /// <summary>
        /// A focus request that DrawWindow applies after layout and then clears.
        /// </summary>
        private bool focusInput;
        private Rect window;
        /// <summary>
        /// The window rect is computed only once, so later drags by the user are kept.
        /// </summary>
        private bool windowInit;
        private GUIStyle logStyle, inputStyle, boxStyle, chipStyle, chipFirstStyle;

        // ---------------------------------------------------------------
        // Autocompletado
        // ---------------------------------------------------------------
        private System.Collections.Generic.List<Commands.Suggestion> suggestions = new System.Collections.Generic.List<Commands.Suggestion>();
        /// <summary>
        /// Suggestions are recomputed only when input differs from this cached value.
        /// </summary>
        private string lastInput;
        /// <summary>
        /// Asks the next Repaint in DrawWindow to put the caret at the end of the text.
        /// </summary>
        private bool moveCursorToEnd;

        private void Awake()
        {
            Instance = this;
            Commands.Register();
            LoadHistory();
            Print("<b>ConsolaCW</b> lista. Escribe <color=#7fd>help</color> para ver los comandos.");
        }

        public static void Print(string msg)
        {
            if (Instance == null) return;
            Instance.lines.Add(msg);
            // Drops the oldest entries, so with 401 lines the first one is removed and 400 remain.
            if (Instance.lines.Count > 400) Instance.lines.RemoveRange(0, Instance.lines.Count - 400);
            // An oversized scroll value pins the view to the bottom, so the newest line is
            // visible.
            Instance.scroll.y = float.MaxValue;
        }

        public static void Clear()
        {
            if (Instance != null) Instance.lines.Clear();
        }

        private void SetOpen(bool open)
        {
            IsOpen = open;
            focusInput = open;
            // Closing the console discards any half-typed command.
            if (!open) input = "";
        }

        /// <summary>
        /// Each flag switches off its subsystem for the rest of the session after the first
        /// exception, so the error is logged once and not every frame.
        /// </summary>
        private bool cheatsBroken, corpsesBroken, fightBroken, lightBroken;

        private void Update()
        {
            // Los descartados se leen tarde: el catálogo del juego existe pocos
            // segundos después de entrar a una partida, no en el menú.
            if (!Discarded.Loaded && Time.realtimeSinceStartup > 5f)
            {
                // This block runs again every frame for as long as Discarded.Loaded stays false,
                // and each step has its own try so that one failure does not skip the others.
                try { Discarded.Load(); Commands.ResetMonsterCache(); }
                catch (Exception e) { Plugin.Log.LogWarning("Descartados: " + e.Message); }
                try { WeaponCompat.Patch(Plugin.HarmonyInstance); }
                catch (Exception e) { Plugin.Log.LogWarning("Compat armas: " + e.Message); }
                try { PushCompat.Apply(Plugin.HarmonyInstance); }
                catch (Exception e) { Plugin.Log.LogWarning("Compat Push: " + e.Message); }
                try { ShopPages.Apply(Plugin.HarmonyInstance); }
                catch (Exception e) { Plugin.Log.LogWarning("Tienda: " + e.Message); }
            }

            // A failed apply also sets Done, so it is attempted only once.
            if (Discarded.Loaded && !SkateCompat.Done)
            {
                try { SkateCompat.Apply(); }
                catch (Exception e) { SkateCompat.Done = true; Plugin.Log.LogWarning("CW Skate compat: " + e.Message); }
            }
            // Runs every frame, whatever the state of Done.
            SkateCompat.Tick();

            if (Discarded.Loaded && !MonsterSpawnerCompat.Done
                && Time.realtimeSinceStartup > nextCompatTry)
            {
                // Retries are spaced three seconds apart until Done, and an exception sets Done so
                // there are no more retries.
                nextCompatTry = Time.realtimeSinceStartup + 3f;
                try { MonsterSpawnerCompat.Apply(); }
                catch (Exception e) { MonsterSpawnerCompat.Done = true; Plugin.Log.LogWarning("Monster Spawner compat: " + e); }
            }

            if (!cheatsBroken)
                try { Cheats.Tick(); }
                catch (Exception e) { cheatsBroken = true; Plugin.Log.LogWarning("Trucos desactivados en esta versión: " + e.Message); }

            if (!corpsesBroken)
                try { Corpses.Tick(); }
                catch (Exception e) { corpsesBroken = true; Plugin.Log.LogWarning("Cadáveres desactivados en esta versión: " + e.Message); }

            if (!fightBroken)
                try { Infighting.Tick(); }
                catch (Exception e) { fightBroken = true; Plugin.Log.LogWarning("Peleas/vida desactivadas: " + e); }

            if (!lightBroken)
                try { LightDiag.Tick(); }
                catch (Exception e) { lightBroken = true; Plugin.Log.LogWarning("Diagnóstico de luz desactivado: " + e.Message); }
        }

        /// <summary>
        /// Starts at zero, so the first Monster Spawner attempt is not delayed.
        /// </summary>
        private float nextCompatTry;

        // Reafirmar el cursor tras el frame del juego mantiene controles y cámara.
        private void LateUpdate()
        {
            if (IsOpen)
            {
                // Setting the cursor in LateUpdate runs after the game's own Update has locked it.
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            }
        }

        private void OnGUI()
        {
            Event e = Event.current;
            if (e.type == EventType.KeyDown)
            {
                // The toggle key is consumed so it never reaches the text field, and the return
                // skips all drawing for this event.
                if (e.keyCode == Plugin.ToggleKey.Value) { SetOpen(!IsOpen); e.Use(); return; }
                else if (IsOpen && e.keyCode == KeyCode.Escape) { SetOpen(false); e.Use(); return; }
            }

            // A failure in the health bars turns them off instead of breaking the rest of OnGUI.
            try { HealthBars.Draw(); }
            catch (Exception ex) { HealthBars.Enabled = false; Plugin.Log.LogWarning("Barras de vida desactivadas: " + ex.Message); }

            // La marca de impacto va siempre visible, con la consola cerrada o abierta.
            HitMarker.Draw();

            if (!IsOpen) return;

            // GUI.skin is only usable inside OnGUI, so the styles are built here on first use and
            // then reused.
            if (logStyle == null)
            {
                logStyle = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = true, fontSize = 13 };
                inputStyle = new GUIStyle(GUI.skin.textField) { fontSize = 15, alignment = TextAnchor.MiddleLeft };
                boxStyle = new GUIStyle(GUI.skin.box) { padding = new RectOffset(6, 6, 4, 4), margin = new RectOffset(2, 2, 2, 2) };
                chipStyle = new GUIStyle(GUI.skin.button) { richText = true, fontSize = 13, padding = new RectOffset(8, 8, 3, 3) };
                chipFirstStyle = new GUIStyle(chipStyle) { fontStyle = FontStyle.Bold };
                chipFirstStyle.normal.textColor = new Color(0.5f, 1f, 0.85f);
            }

            if (!windowInit)
            {
                // On a 1920x1080 screen w is 1632 and h is 453.6, so the window is centred at x
                // 144 and sits 30 pixels from the top.
                float w = Mathf.Max(600, Screen.width * 0.85f);
                float h = Mathf.Max(320, Screen.height * 0.42f);
                window = new Rect((Screen.width - w) / 2f, 30f, w, h);
                windowInit = true;
            }

            // A lower depth draws this GUI above other OnGUI layers.
            GUI.depth = -1000;
            // The fixed id keeps the window's identity the same across frames.
            window = GUI.Window(49374, window, DrawWindow,
                "ConsolaCW  (" + Plugin.ToggleKey.Value + " / Esc para cerrar)");
        }

        private void RefreshSuggestions()
        {
            if (input == lastInput) return;
            lastInput = input;
            // Commands.Suggest never receives null, because a null input is passed as an empty
            // string.
            suggestions = Commands.Suggest(input ?? "");
        }

        private void ApplySuggestion(Commands.Suggestion s)
        {
            // Replaces the whole input with the suggestion's Insert text and keeps keyboard focus
            // on the field.
            SetInput(s.Insert);
            focusInput = true;
        }

        // Cambia el texto y deja el cursor al final, para poder seguir escribiendo.
        private void SetInput(string text)
        {
            input = text ?? "";
            // Updates the focused control's TextEditor at once, and moveCursorToEnd repeats the
            // update on the next Repaint in case IMGUI resets the caret.
            TextEditor te = GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl) as TextEditor;
            if (te != null) { te.text = input; te.MoveTextEnd(); }
            moveCursorToEnd = true;
        }

        // ---------------------------------------------------------------
        // Historial
        // ---------------------------------------------------------------
        private static string HistoryFile
        {
            // The history file sits in the BepInEx config folder.
            get { return Path.Combine(Paths.ConfigPath, "ConsolaCW_historial.txt"); }
        }

        private void LoadHistory()
        {
            try
            {
                // Blank or whitespace-only lines in the file are skipped.
                if (File.Exists(HistoryFile))
                    history.AddRange(File.ReadAllLines(HistoryFile).Where(l => l.Trim().Length > 0));
            }
            catch (Exception e) { Plugin.Log.LogWarning("No se pudo leer el historial: " + e.Message); }
        }

        private void SaveHistory()
        {
            try
            {
                // Keeps only the newest 200 commands, in memory and on disk.
                if (history.Count > 200) history.RemoveRange(0, history.Count - 200);
                File.WriteAllLines(HistoryFile, history.ToArray());
            }
            catch (Exception e) { Plugin.Log.LogWarning("No se pudo guardar el historial: " + e.Message); }
        }

        // ---------------------------------------------------------------
        // Ventana
        // ---------------------------------------------------------------
        private void DrawWindow(int id)
        {
            // Las teclas especiales hay que tomarlas antes de que el campo de texto
            // las convierta en caracteres.
            Event e = Event.current;
            // Keys are intercepted only while the named input field has focus, and e.Use stops the
            // TextField from also handling them.
            if (e.type == EventType.KeyDown && GUI.GetNameOfFocusedControl() == "cw_input")
            {
                if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter)
                {
                    Submit();
                    e.Use();
                }
                else if (e.keyCode == KeyCode.Tab)
                {
                    RefreshSuggestions();
                    // Tab applies the first suggestion, the same one shown in bold.
                    if (suggestions.Count > 0) ApplySuggestion(suggestions[0]);
                    e.Use();
                }
                else if (e.keyCode == KeyCode.UpArrow)
                {
                    if (history.Count > 0)
                    {
                        // The first Up press saves the draft and jumps to the newest entry, and
                        // later presses step back, stopping at the oldest.
                        if (historyIndex < 0) { draft = input; historyIndex = history.Count - 1; }
                        else if (historyIndex > 0) historyIndex--;
                        SetInput(history[historyIndex]);
                    }
                    e.Use();
                }
                else if (e.keyCode == KeyCode.DownArrow)
                {
                    // With three entries at index 2, Down makes it 3, which is past the end, so it
                    // resets to -1 and restores the draft.
                    if (historyIndex >= 0)
                    {
                        historyIndex++;
                        if (historyIndex >= history.Count) { historyIndex = -1; SetInput(draft ?? ""); }
                        else SetInput(history[historyIndex]);
                    }
                    e.Use();
                }
                else if (e.character == '\t') e.Use();
            }

            GUILayout.BeginVertical();

            GUILayout.BeginHorizontal(boxStyle);
            GUILayout.Label("<b>></b>", logStyle, GUILayout.Width(14));
            // This name is what the focus checks and FocusControl look up.
            GUI.SetNextControlName("cw_input");
            input = GUILayout.TextField(input ?? "", inputStyle, GUILayout.ExpandWidth(true), GUILayout.Height(26));
            if (GUILayout.Button("Enviar", GUILayout.Width(70), GUILayout.Height(26))) Submit();
            GUILayout.EndHorizontal();

            // ---- Comandos parecidos (clicables) ---------------------------------
            RefreshSuggestions();
            GUILayout.BeginVertical(boxStyle, GUILayout.MinHeight(52));
            if (suggestions.Count == 0)
            {
                GUILayout.Label("<color=#888>Empieza a escribir para ver comandos parecidos. Tab completa la primera sugerencia.</color>", logStyle);
            }
            else
            {
                GUILayout.BeginHorizontal();
                // At most ten chips are drawn, and a label counts any extra suggestions.
                int shown = Mathf.Min(suggestions.Count, 10);
                for (int i = 0; i < shown; i++)
                {
                    if (GUILayout.Button(suggestions[i].Label, i == 0 ? chipFirstStyle : chipStyle, GUILayout.ExpandWidth(false)))
                        ApplySuggestion(suggestions[i]);
                }
                if (suggestions.Count > shown)
                    GUILayout.Label("<color=#888>+" + (suggestions.Count - shown) + " más</color>", logStyle, GUILayout.ExpandWidth(false));
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                // Descripción de la sugerencia resaltada.
                GUILayout.Label(suggestions[0].Detail, logStyle);
            }
            GUILayout.EndVertical();

            scroll = GUILayout.BeginScrollView(scroll, boxStyle, GUILayout.ExpandHeight(true));
            for (int i = 0; i < lines.Count; i++) GUILayout.Label(lines[i], logStyle);
            GUILayout.EndScrollView();

            GUILayout.EndVertical();

            // Focus is applied after the controls are laid out, so the named control exists.
            if (focusInput)
            {
                GUI.FocusControl("cw_input");
                focusInput = false;
            }

            // Si el texto cambió por software el cursor queda al principio; se mueve al final.
            if (moveCursorToEnd && e.type == EventType.Repaint)
            {
                // Doing this only on Repaint puts the caret at the end after the field has drawn
                // its new text.
                TextEditor te = GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl) as TextEditor;
                if (te != null) { te.text = input; te.MoveTextEnd(); }
                moveCursorToEnd = false;
            }

            // Only a strip 20 pixels high at the top of the window starts a drag.
            GUI.DragWindow(new Rect(0, 0, 10000, 20));
        }

        private void Submit()
        {
            // History browsing and the draft are reset even when the command is empty.
            string cmd = (input ?? "").Trim();
            input = "";
            historyIndex = -1;
            focusInput = true;
            draft = "";
            if (cmd.Length == 0) return;

            // Removing any earlier copy first moves a repeated command to the newest position.
            history.Remove(cmd);
            history.Add(cmd);
            SaveHistory();

            // The command is echoed before running, so its output appears below it.
            Print("<color=#aaa>> " + cmd + "</color>");
            Commands.Run(cmd);
        }
    }
}
