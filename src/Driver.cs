/*
 * Dresses one Company wall at runtime. Init walks the wall's hierarchy once and sorts children by
 * name into eyes, text fields, show/hide groups, posed parts and spinners. Update re-reads game
 * state four times a second to set `_stage`, `_mood`, texts and group visibility. Every frame it
 * eases the named channels in `_chan`, places posed parts between their two pose siblings, spins
 * spinners, and turns the eyes. React sets a timed `_reaction` that Read, Apply and Look all
 * consult.
 */
using System.Collections.Generic;
using System.Globalization;
using GameNetcodeStuff;
using GordionOverhaul.Core;
using TMPro;
using UnityEngine;

namespace GordionOverhaul
{
    // Runs per dressed Company wall: moves its parts, drives its text, and turns its eye.
    internal class Driver : MonoBehaviour
    {
        /// <summary>
        /// Set by each Init and cleared by OnDestroy only while it still points at this driver, so
        /// the most recent Init wins.
        /// </summary>
        internal static Driver Instance;

        /// <summary>
        /// Parallel to `_eyeRest`: index i in both lists is the same eye, and its rest rotation is
        /// captured when it is collected.
        /// </summary>
        private readonly List<Transform> _eyes = new List<Transform>();
        private readonly List<Quaternion> _eyeRest = new List<Quaternion>();
        private readonly List<TMP_Text> _rate = new List<TMP_Text>();
        /// <summary>
        /// One list per RateCell digit suffix 0 to 3; Read gives every text in list i the character
        /// at index i of `Readout.Cells(rate)`.
        /// </summary>
        private readonly List<TMP_Text>[] _cells = { new List<TMP_Text>(), new List<TMP_Text>(), new List<TMP_Text>(), new List<TMP_Text>() };
        private readonly List<TMP_Text> _board = new List<TMP_Text>();
        /// <summary>
        /// Keyed by full object name, so several objects with the same name share one list and
        /// switch together.
        /// </summary>
        private readonly Dictionary<string, List<GameObject>> _groups = new Dictionary<string, List<GameObject>>();
        private readonly List<Posed> _posed = new List<Posed>();
        private readonly List<Spinner> _spin = new List<Spinner>();

        private DepositItemsDesk _desk;
        private Reaction _reaction = Reaction.None;
        private float _reactionUntil;
        private float _nextRead;
        private Stage _stage;
        private string _moodName = "";
        private MoodKind _mood;

        /// <summary>
        /// Current value per channel; the key is the second dot-separated segment of a `Drive.`
        /// name, and a posed part whose channel is missing here reads 0.
        /// </summary>
        private readonly Dictionary<string, float> _chan = new Dictionary<string, float>
        {
            { "lid", 0.6f }, { "presence", 0f }, { "hatch", 0f }, { "alarm", 0f },
        };

        /// <summary>
        /// Order matters: Collect fills the lists that Read writes to, and `Apply(1)` snaps every
        /// channel straight to its target instead of easing from the defaults.
        /// </summary>
        internal void Init(DepositItemsDesk desk, WallId wall)
        {
            Instance = this;
            _desk = desk;
            Collect(transform);
            Read(first: true);
            Apply(1);
        }

        private void OnDestroy()
        {
            // The guard keeps a newer driver's registration from being cleared by an older one's
            // destruction.
            if (Instance == this) Instance = null;
        }

        internal void React(Reaction r)
        {
            // While an Attack is still holding, any other reaction is ignored; a new Attack
            // restarts the hold.
            if (_reaction == Reaction.Attack && Time.time < _reactionUntil && r != Reaction.Attack) return;
            _reaction = r;
            _reactionUntil = Time.time + EyeRules.Hold(r);
        }

        private void Collect(Transform t)
        {
            // An inactive object named `Wall_…` is skipped together with its whole subtree, so
            // hidden wall variants contribute nothing; other inactive objects are still walked.
            if (!t.gameObject.activeSelf && t.name.StartsWith("Wall_")) return;
            string n = t.name;
            if (n == "EyeBall") { _eyes.Add(t); _eyeRest.Add(t.localRotation); }
            else if (n == "RateText") Add(_rate, t);
            else if (n == "BoardText") Add(_board, t);
            else if (n.StartsWith("RateCell") && int.TryParse(n.Substring("RateCell".Length), out int i) && i >= 0 && i < _cells.Length) Add(_cells[i], t);
            else if (n.StartsWith("Stage_") || n.StartsWith("Mood_") || n.StartsWith("React_"))
            {
                if (!_groups.TryGetValue(n, out List<GameObject> list)) _groups[n] = list = new List<GameObject>();
                list.Add(t.gameObject);
            }
            else if (n.StartsWith("Drive.") && t.parent != null)
            {
                string[] p = n.Split('.');
                if (p.Length >= 3)
                {
                    // For example, `Drive.lid.Upper` gives ch `lid.Upper` and looks up siblings
                    // `Pose0.lid.Upper` and `Pose1.lid.Upper`, with Channel `lid`; names with
                    // fewer than three segments are ignored.
                    string ch = n.Substring("Drive.".Length);
                    Transform p0 = t.parent.Find("Pose0." + ch);
                    Transform p1 = t.parent.Find("Pose1." + ch);
                    if (p0 != null && p1 != null) _posed.Add(new Posed { Part = t, P0 = p0, P1 = p1, Channel = p[1] });
                    else Plugin.Log.LogWarning(n + " has no Pose0/Pose1 siblings; left still.");
                }
            }
            else if (n.StartsWith("Spin."))
            {
                string[] p = n.Split('.');
                // The speed comes from the second dot segment only, so `Spin.45` gives 45, but
                // `Spin.-12.5` gives -12 because the split also breaks at the decimal point.
                if (p.Length >= 2 && float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float s))
                    _spin.Add(new Spinner { Part = t, Speed = s });
            }

            // Recursion continues under matched objects too, so nested parts are found at any
            // depth.
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i));
        }

        private static void Add(List<TMP_Text> list, Transform t)
        {
            // Objects with the right name but no TMP_Text component are left out.
            TMP_Text text = t.GetComponent<TMP_Text>();
            if (text != null) list.Add(text);
        }

        private void Update()
        {
            // Read is throttled to every 0.25 s, while easing and eye motion still run every
            // frame.
            if (Time.time >= _nextRead) { Read(first: false); _nextRead = Time.time + 0.25f; }
            if (_reaction != Reaction.None && Time.time >= _reactionUntil) _reaction = Reaction.None;
            // For example, at 60 fps k is about 0.05, so each frame closes roughly 5% of the
            // remaining gap to each target.
            Apply(Mathf.Clamp01(Time.deltaTime * 3f));
            Look();
        }

        private void Read(bool first)
        {
            TimeOfDay tod = TimeOfDay.Instance;
            StartOfRound round = StartOfRound.Instance;
            if (tod == null || round == null) return;

            float rate = round.companyBuyingRate;
            // Falls back to 3 deadline days when the quota settings are missing.
            int deadline = tod.quotaVariables != null ? tod.quotaVariables.deadlineDaysAmount : 3;
            _stage = Stages.Of(tod.daysUntilDeadline, deadline, rate, tod.quotaFulfilled, tod.profitQuota);
            _moodName = tod.currentCompanyMood != null ? tod.currentCompanyMood.name : "";
            _mood = Moods.Of(_moodName);

            string rateText = Readout.RateText(rate);
            // Only differing text is assigned, so unchanged readouts are not rewritten on every
            // read.
            foreach (TMP_Text t in _rate) if (t.text != rateText) t.text = rateText;

            char[] cells = Readout.Cells(rate);
            for (int i = 0; i < _cells.Length; i++)
                foreach (TMP_Text t in _cells[i])
                {
                    string s = cells[i].ToString();
                    if (t.text != s) t.text = s;
                }

            if (_board.Count > 0)
            {
                string board = string.Join("\n", Core.Board.Lines(tod.daysUntilDeadline, Moods.Label(_mood, _moodName),
                    tod.quotaFulfilled, tod.profitQuota, rate,
                    Plugin.Xmas != null && Plugin.Xmas.On ? XmasRules.Want(round.randomMapSeed) : null,
                    Net.Bonus));
                foreach (TMP_Text t in _board) if (t.text != board) t.text = board;
            }

            foreach (KeyValuePair<string, List<GameObject>> kvp in _groups)
            {
                bool on;
                // For example, with `_stage` Mid only `Stage_Mid` groups are active; a group whose
                // suffix matches no current value stays hidden.
                if (kvp.Key.StartsWith("Stage_")) on = kvp.Key == "Stage_" + _stage;
                else if (kvp.Key.StartsWith("Mood_")) on = kvp.Key == "Mood_" + _mood;
                else on = kvp.Key == "React_" + _reaction;
                foreach (GameObject go in kvp.Value)
                    if (go.activeSelf != on) go.SetActive(on);
            }
        }

        private void Apply(float k)
        {
            bool door = _desk != null && _desk.doorOpen;
            bool alarm = _desk != null && _desk.attacking;
            // The desk's attacking flag overrides the stored reaction for the lid target only.
            Reaction r = alarm ? Reaction.Attack : _reaction;

            Ease("lid", EyeRules.Openness(_stage, _mood, r), k);
            // Presence eases at 0.3 times the base rate and alarm at twice the rate, so presence
            // drifts slowly while alarm reacts fast.
            Ease("presence", EyeRules.Presence(_stage), k * 0.3f);
            Ease("hatch", door ? 1 : 0, k);
            Ease("alarm", alarm ? 1 : 0, k * 2f);

            foreach (Posed p in _posed)
            {
                if (p.Part == null || p.P0 == null || p.P1 == null) continue;
                float f = _chan.TryGetValue(p.Channel, out float v) ? v : 0;
                // Unclamped lerps let channel values outside 0 to 1 carry a part past its two
                // poses.
                p.Part.localPosition = Vector3.LerpUnclamped(p.P0.localPosition, p.P1.localPosition, f);
                p.Part.localRotation = Quaternion.SlerpUnclamped(p.P0.localRotation, p.P1.localRotation, f);
                p.Part.localScale = Vector3.LerpUnclamped(p.P0.localScale, p.P1.localScale, f);
            }

            // Multiplier on each spinner's own speed: for example, `Spin.90` in the Mid stage
            // turns 63 degrees per second around local Z.
            float speed = alarm ? 1.3f : _stage == Stage.Blank ? 0.4f : _stage == Stage.Mid ? 0.7f : 1f;
            foreach (Spinner s in _spin) if (s.Part != null) s.Part.Rotate(0, 0, s.Speed * speed * Time.deltaTime, Space.Self);
        }

        /// <summary>
        /// Only the four keys seeded in `_chan` may be passed; any other key makes the indexer read
        /// throw.
        /// </summary>
        private void Ease(string ch, float target, float k) => _chan[ch] = Mathf.Lerp(_chan[ch], target, k);

        private void Look()
        {
            if (_eyes.Count == 0) return;

            Vector3? target = null;
            // The desk takes priority when its door is open or a HatchOpen reaction holds;
            // otherwise the nearest player is tracked unless the setting is off or the mood is
            // Asleep. With no target, the eyes return to their rest rotation.
            if (_desk != null && (_desk.doorOpen || _reaction == Reaction.HatchOpen)) target = _desk.transform.position;
            else if (Net.EyeFollows && _mood != MoodKind.Asleep) target = Nearest();

            for (int i = 0; i < _eyes.Count; i++)
            {
                Transform eye = _eyes[i];
                if (eye == null) continue;

                Quaternion aim = _eyeRest[i];
                if (target.HasValue && eye.parent != null)
                {
                    // Brings the target into the parent's space relative to the eye, then removes
                    // the rest rotation so yaw and pitch are measured from the rest forward
                    // direction.
                    Vector3 toLocal = eye.parent.InverseTransformPoint(target.Value) - eye.localPosition;
                    Quaternion rest = _eyeRest[i];
                    Vector3 r = Quaternion.Inverse(rest) * toLocal;
                    float yaw = Mathf.Atan2(r.x, r.z) * Mathf.Rad2Deg;
                    // The minus sign is needed because a positive X rotation in Unity tips the
                    // forward axis downward.
                    float pitch = -Mathf.Atan2(r.y, new Vector2(r.x, r.z).magnitude) * Mathf.Rad2Deg;
                    EyeRules.ClampLook(ref yaw, ref pitch, 40, 25);
                    aim = rest * Quaternion.Euler(pitch, yaw, 0);
                }

                // Eyes snap faster during HatchOpen or Attack reactions; this reads the stored
                // reaction, not the desk's attacking flag.
                float speed = _reaction == Reaction.HatchOpen || _reaction == Reaction.Attack ? 10f : 2.5f;
                eye.localRotation = Quaternion.Slerp(eye.localRotation, aim, Mathf.Clamp01(Time.deltaTime * speed));
            }
        }

        private Vector3? Nearest()
        {
            StartOfRound round = StartOfRound.Instance;
            if (round == null || round.allPlayerScripts == null) return null;
            Vector3? best = null;
            float bestDist = float.MaxValue;
            // Distance is measured from the first eye for all eyes.
            Vector3 eye = _eyes[0].position;
            foreach (PlayerControllerB p in round.allPlayerScripts)
            {
                if (p == null || !p.isPlayerControlled || p.isPlayerDead) continue;
                // Without a gameplay camera, the head is estimated 1.6 units above the player's
                // origin.
                Vector3 head = p.gameplayCamera != null ? p.gameplayCamera.transform.position : p.transform.position + Vector3.up * 1.6f;
                float d = (head - eye).sqrMagnitude;
                if (d < bestDist) { bestDist = d; best = head; }
            }
            return best;
        }

        private struct Posed { public Transform Part, P0, P1; public string Channel; }
        private struct Spinner { public Transform Part; public float Speed; }
    }
}
