/*
 * One part of a partial MonoBehaviour: it runs the per-frame loop and sizes the 3D stage, and it
 * holds fields and small record classes that the other parts share. Update does nothing until
 * _built is set. In edit mode it only keeps the stage fitted; in play mode it runs the guide, the
 * active tab's update with a pause-aware time step, confetti and tap handling, then ApplyStage.
 * ApplyStage recomputes the fit through FitToFreeArea only while the _fitFrames countdown (set by
 * RefitSoon) is positive, then orients and scales _view. LateUpdate runs after all of that and
 * keeps captions, sky, billboards and labels in line with the stage.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.ElementSymbols
{
	public partial class ElementsLab : MonoBehaviour
	{
		/// <summary>
		/// ApplyStage takes one off this count per call and refits while it is above zero, so a
		/// single request refits on the next six stage updates.
		/// </summary>
		private void RefitSoon() => _fitFrames = 6;                              // refit the stage to the free frame again shortly

		// ──────────────────────────────────────────────────────────────────────
		// FRAME
		// ──────────────────────────────────────────────────────────────────────
		private void Update()
		{
			if (!_built) return;

			// Outside play mode, simulation, input and effects are skipped; ApplyStage then refits
			// on every call regardless of _fitFrames.
			if (!Application.isPlaying)
			{
				ApplyStage(0);
				return;
			}

			GuideTick();
			// A long hitch advances time by at most 50 ms, so a 0.2 s stall counts as 0.05 s.
			// simDt is zero while paused, but the second argument still carries dt so
			// non-simulation animation keeps moving.
			float dt = Mathf.Min(Time.deltaTime, 0.05f);
			float simDt = _paused ? 0 : dt;

			TwinkleStars(Time.time);
			// The subtraction happens only while the timer is positive, and the flash hides on the
			// frame it reaches zero or below.
			if (_flashT > 0 && (_flashT -= dt) <= 0) HideFlash();

			// _tab follows the Tab enum order; every value above 3 falls through to the particle
			// view.
			switch (_tab)
			{
				case 0: UpdateMatter(simDt, dt); break;
				case 1: UpdateJoin(simDt, dt); break;
				case 2: UpdateSymbol(simDt, dt); break;
				case 3: UpdateFormula(simDt, dt); break;
				default: UpdateParticle(simDt, dt); break;
			}
			// Confetti is stepped with dt, not simDt, so it keeps falling while the simulation is
			// paused.
			StepConfetti(dt);
			HandlePointer();

			// A change of screen size changes the free frame too
			Vector2 sc = new Vector2(Screen.width, Screen.height);
			if (sc != _lastScreen)
			{
				_lastScreen = sc;
				RefitSoon();
			}

			// The stage is applied last, so the fit and view transform use this frame's tab, modes
			// and any refit request.
			ApplyStage(dt);
		}

		private void LateUpdate()
		{
			if (!_built) return;
			if (Application.isPlaying) Ch3Layout.KeepCaptions(_mid);

			// The sky follows the stage position here, after every Update-phase change for this
			// frame.
			if (_sky && _stage) _sky.position = _stage.position;
			FaceCamera();
			PlaceAllLabels();
		}

		private void HandlePointer()
		{
			Pointer p = Pointer.current;
			if (p == null) return;

			// _down records whether the press began off the UI. A release counts only when that
			// press did, so a press that starts on a button and is released over the model never
			// clicks it.
			if (p.press.wasPressedThisFrame)
			{
				_down = !OverUI();                            // UI clicks never reach the model
				_downPos = p.position.ReadValue();
			}
			if (!p.press.wasReleasedThisFrame || !_down) return;

			_down = false;
			Vector2 at = p.position.ReadValue();
			// The slop scales with screen height: 8 px at 1080 rows and 16 px at 2160. A release
			// farther than that from the press point is a drag and is ignored; squared distances
			// avoid a square root.
			float slop = 8f * Screen.height / 1080f;          // generous for taps
			if ((at - _downPos).sqrMagnitude > slop * slop) return;
			// Symbols mode picks letters; other modes inspect atoms
			if (_tab == 2) SymbolClick(at);
			else AtomClick(at);
		}

		/// <summary>True when the pointer is on the UI this frame (graphics or a button).</summary>
		private static bool OverUI()
		{
			EventSystem es = EventSystem.current;
			if (!es) return false;
			// The parameterless check covers the default pointer. A touch is checked separately by
			// the primary touch's id, and only while that touch is pressed.
			if (es.IsPointerOverGameObject()) return true;
			Touchscreen t = Touchscreen.current;
			return t != null && t.primaryTouch.press.isPressed
				&& es.IsPointerOverGameObject(t.primaryTouch.touchId.ReadValue());
		}

		/// <summary>Half-span of the visible content, in model units, before fit scaling.</summary>
		private void ContentExtents(out float hw, out float hh)
		{
			// These are half-extents in model units before _fit is applied. The formula tab
			// computes its own through FormulaExtents.
			switch (_tab)
			{
				case 0: hw = 7.8f; hh = 4.9f; break;
				case 1: hw = 4.2f; hh = 3.1f; break;
				case 2: hw = 5.6f; hh = 4.3f; break;
				case 3: FormulaExtents(out hw, out hh); break;
				default:                                      // Particles
					// Particle mode 1 uses a wider, shorter box than the other particle modes.
					hw = _pMode == 1 ? 6.2f : 5.6f;
					hh = _pMode == 1 ? 3.8f : 4.6f;
					break;
			}
		}

		private float CurrentTilt()
		{
			// With viewTilt 14 this gives 0 for formula mode 2, -4.2 on the symbols tab, -21 in
			// particle mode 0 and -14 everywhere else.
			if (_tab == 3 && _fMode == 2) return 0;
			if (_tab == 2) return -viewTilt * 0.3f;
			if (_tab == 4 && _pMode == 0) return -viewTilt * 1.5f;
			return -viewTilt;
		}

		/// <summary>Stage transform — grow to the largest size the free frame allows.</summary>
		private void ApplyStage(float dt)
		{
			// Without both the stage and the view transform, nothing is positioned or scaled.
			if (!_stage || !_view) return;

			// In play mode the stage is re-centred on the free area on every call, before any
			// refit.
			if (Application.isPlaying) Ch3Layout.CenterOnArea(this, _mid);

			Camera cam = Cam;
			if (cam && (_fitFrames > 0 || !Application.isPlaying))
			{
				if (_fitFrames > 0) _fitFrames--;
				FitToFreeArea(cam);
			}

			// _face is the camera-facing rotation captured at the last fit. The tilt turns about
			// the view's local x axis, and stageOffset is applied in that facing frame.
			_view.rotation = _face * Quaternion.Euler(CurrentTilt(), 0, 0);
			_view.position = _stage.position + _face * stageOffset;

			// Dividing by the stage's world x scale cancels it out, and the floor prevents a
			// divide by zero. With lossy scale 2, _fit 0.5 and stageScale 1, model is 0.5 and
			// local scale is 0.25, which gives a world scale of 0.5 when the view inherits the
			// stage's scale.
			float parent = Mathf.Max(0.0001f, _stage.lossyScale.x);
			float model = _fit * stageScale;
			_view.localScale = Vector3.one * (model / parent);

			// Lights and line widths receive the final world model scale, so they track both the
			// fit and stageScale.
			UpdateLights(model);
			UpdateWidths(model);
		}

		/// <summary>Scales the stage so its content fills the free screen rect at the stage's depth.</summary>
		private void FitToFreeArea(Camera cam)
		{
			Transform ct = cam.transform;
			Vector3 skyC = _stage.position;
			// This is the distance along the camera's forward axis, not the straight-line
			// distance. It is floored at 0.05 so a stage at or behind the camera cannot produce
			// zero or negative sizes.
			float depth = Mathf.Max(0.05f, Vector3.Dot(skyC - ct.position, ct.forward));

			_face = Quaternion.LookRotation(ct.forward, ct.up);

			Rect full = cam.pixelRect;
			float left = full.xMin, right = full.xMax, bottom = full.yMin, top = full.yMax;
			// Canvases are laid out first so FreeRect reads panel positions that reflect any
			// layout change made this frame.
			Canvas.ForceUpdateCanvases();
			// When FreeRect returns false, the whole camera pixel rect is used as the free area.
			if (Ch3Layout.FreeRect(_mid, out Rect f))
			{
				left = f.xMin;
				right = f.xMax;
				bottom = f.yMin;
				top = f.yMax;
			}
			float availW = Mathf.Max(50f, right - left);
			// Both spans have a 50 px floor. Height also loses 60 px, so a tiny frame still yields
			// a positive fit.
			float availH = Mathf.Max(50f, top - bottom - 60f);     // small label headroom at top

			// world size per pixel at the model's depth
			float perspServe = cam.orthographic
				? cam.orthographicSize / depth
				: Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
			// Half the visible height divided by half the pixel height gives world units per
			// pixel. With fov 60, depth 10 and 1080 px this is 5.77 / 540 ≈ 0.0107.
			float wppAtSky = depth * perspServe / (full.height * 0.5f);

			ContentExtents(out float wRead, out float hRead);
			// The smaller of the two axis ratios wins, so content fits both ways, and 0.94 leaves
			// a margin. On the matter tab with availH 900, availW 1500 and wpp 0.0107: height
			// gives 4.8/4.9 ≈ 0.98, width gives 8.0/7.8 ≈ 1.03, so _fit ≈ 0.98 × 0.94 ≈ 0.92.
			_fit = Mathf.Min(availH * 0.5f * wppAtSky / hRead, availW * 0.5f * wppAtSky / wRead) * 0.94f;
		}

		private readonly List<Pool> _pools = new List<Pool>();
		private readonly List<Piece> _confetti = new List<Piece>();
		/// <summary>
		/// These are confetti motion constants used by the confetti step.
		/// </summary>
		private float _cfGravity = 5.0f, _cfTerminal = 1.1f, _cfFlutter = 0.6f;
		private static readonly string[] ConfettiCols = { "f06aa8", "ffd43b", "51cf66", "4dabf7", "ff922b" };
		// Cached shader ids
		private static readonly int ColorId = Shader.PropertyToID("_BaseColor");
		private static readonly int LegacyColorId = Shader.PropertyToID("_Color");
		private static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");
		private readonly List<TextMeshPro> _cLabels = new List<TextMeshPro>();
		private readonly List<Transform> _caps = new List<Transform>();
		private int _mi = 5;
		private int _hMode = 1;
		private int _pzPicked = -1;
		private readonly int[] _wv = new int[6];
		private Quaternion _cmpGoal = Quaternion.identity;
		private string _bCenter = "O";
		private readonly List<string> _bAtt = new List<string>();
		private readonly HashSet<string> _got = new HashSet<string>();
		private readonly List<Pill> _fModes = new List<Pill>();
		private readonly List<Pill> _molChips = new List<Pill>();
		private readonly List<Pill> _tokens = new List<Pill>();
		private readonly List<Pill> _pzOpts = new List<Pill>();
		private readonly List<Pill> _centerPills = new List<Pill>();
		private readonly List<Pill> _hPills = new List<Pill>();
		private readonly List<WriteRow> _wRows = new List<WriteRow>();
		private readonly List<TableRow> _t304 = new List<TableRow>();
		private readonly List<CollCard> _coll = new List<CollCard>();
		private readonly List<Image> _hands = new List<Image>();
		private readonly GameObject[] _fBoxes = new GameObject[5];
		private Vector3[] _jApart = new Vector3[0];
		private Vector3[] _jJoin = new Vector3[0];
		private int _jGuess = -1;
		private int[] _sOrder = new int[0];
		private int _sPicked = -1;
		private readonly List<Pill> _jChips = new List<Pill>();
		private readonly List<Pill> _aModes = new List<Pill>();
		private readonly List<Pill> _sOpts = new List<Pill>();
		private readonly List<Pill> _stylePills = new List<Pill>();
		private readonly List<DefCard> _defs = new List<DefCard>();
		private readonly List<Object> _owned = new List<Object>();
		private readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
		private readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
		private readonly List<Transform> _billboards = new List<Transform>();
		private readonly List<StageLight> _lights = new List<StageLight>();
		private readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();
		private readonly List<TextMeshPro> _grpLabels = new List<TextMeshPro>();
		private readonly List<Pill> _subPills = new List<Pill>();
		private readonly List<Pill> _waterPills = new List<Pill>();
		private readonly List<CountRow> _countRows = new List<CountRow>();
		private int _si = 3;
		private int _k = 6;
		private int _bGuess = -1;
		private int _waterSrc = -1;
		private readonly List<string> _matEls = new List<string>();
		private readonly List<Nucleon> _protons = new List<Nucleon>();
		private readonly List<Nucleon> _neutrons = new List<Nucleon>();
		private readonly List<Ball3> _elec = new List<Ball3>();
		private readonly int[] _eShell = new int[11];
		private readonly int[] _eIdx = new int[11];
		private readonly int[] _eCnt = new int[4];
		private readonly GameObject[] _rings = new GameObject[4];
		private int _pp = 1;
		private int _pe = 1;
		private readonly List<Pill> _pModes = new List<Pill>();
		private readonly List<TableRow> _t305 = new List<TableRow>();
		private readonly List<TaskCell> _task = new List<TaskCell>();
		private readonly List<Cube> _cubes = new List<Cube>();
		private readonly List<Pill> _letterPills = new List<Pill>();
		private readonly List<Pill> _symPicks = new List<Pill>();
		private readonly List<int> _symPickIdx = new List<int>();
		private readonly List<CaseRow> _caseRows = new List<CaseRow>();
		private readonly List<Flip> _flips = new List<Flip>();
		private readonly HashSet<int> _solved = new HashSet<int>();
		private readonly List<int> _usedIdx = new List<int>();
		private readonly List<char> _picked = new List<char>();
		private int _yi = 4;
		private string _nameUp = "";
		private readonly List<TabCard> _tabCards = new List<TabCard>();
		private readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
		private readonly GameObject[] _ctrlRoots = new GameObject[5];
		private readonly GameObject[] _panes = new GameObject[5];

		/// <summary>
		/// Index 0 is a zero radius and indices 1 to 3 hold three shell radii; _eCnt and _rings
		/// also have four slots.
		/// </summary>
		private static readonly float[] ShellR = { 0f, 2.6f, 3.9f, 5.2f };
		private static readonly Color CCard = Hex("1c1a26", 1f);
		private static readonly Color CInk = Hex("ece8f4", 1f);
		private static readonly Color CMuted = Hex("a7b4d6", 1f);
		private static readonly Color CLine = Hex("2e2a3c", 1f);
		private static readonly Color CAccent = Hex("f06aa8", 1f);
		private static readonly Color CAccentSoft = Hex("3a1f30", 1f);
		private static readonly Color CStage = Hex("0d1b3e", 0.96f);
		private static readonly Color CStageInk = Hex("dbe4ff", 1f);
		private static readonly Color CGood = Hex("5fd394", 1f);
		private static readonly Color CBad = Hex("ff8a80", 1f);
		private static readonly Color CInfoCard = Hex("15285a", 1f);
		private static readonly Color CPanelCard = Hex("132554", 1f);
		private static readonly Color CTeal = Hex("20c997", 1f);
		private static readonly Color CYellow = Hex("ffd43b", 1f);
		private static readonly Color CRim = Hex("7fa6ff", 0.24f);
		private static readonly Color CDrop = new Color(0.01f, 0.02f, 0.07f, 0.6f);
		private static readonly Color CardIdle = Hex("17295a", 1f);
		private static readonly Color CardActive = Hex("3a1a52", 1f);
		private static readonly Color CPause = Hex("1c3474", 1f);
		private static readonly Color[] LCol = { Hex("4dabf7", 1f), Hex("51cf66", 1f), Hex("ff922b", 1f), Hex("b197fc", 1f) };
		private static readonly Color[] LSoft = { Hex("16304f", 1f), Hex("17361f", 1f), Hex("40280f", 1f), Hex("2c2350", 1f) };
		private static readonly Color CProton = Hex("ff4d6d", 1f);
		private static readonly Color CNeutron = Hex("aab3c5", 1f);
		private static readonly Color CElectron = Hex("4dabf7", 1f);
		private static readonly Color CIsoA = Hex("4dabf7", 1f);
		private static readonly Color CIsoB = Hex("ff922b", 1f);
		private static readonly Color COrange = Hex("ffa94d", 1f);
		/// <summary>
		/// There are five titles, one per Tab value, and _panes and _ctrlRoots each hold five
		/// slots.
		/// </summary>
		public static readonly string[] PartObjects = { "Simple and compound", "Atoms and Molecules", "Symbol of an element", "Signal", "Particles of an atom" };
		// The topics in PartObjects order, as _tab and _panes number them.
		enum Tab { Matter, Join, Symbols, Formula, Particle }
		/// <summary>
		/// Each hint is a Bengali string, indexed by tab in the same order as PartObjects.
		/// </summary>
		private static readonly string[] Hints =
		{
			"আগে অনুমান করুন, তারপর ভেঙে দেখুন · মডেল ঘোরান",
			"প্রতিটি বল একটি পরমাণু · ঘোরান · জুম করুন",
			"নামের অক্ষরে চাপুন, প্রতীক বানান",
			"ঘোরান · জুম করুন · পরমাণুতে চাপুন",
			"ঘোরান · জুম করুন · নিউক্লিয়াস বড় করে দেখানো"
		};

		private class Pool
		{
			public Transform root;
			public string[] sym;
			public Vector3[] goal;
			public float[] size;
			public float[] pop;
			public float[] hl;
			public float[] delay;
			public int count;
			public readonly List<Transform> atoms = new List<Transform>();
			public readonly List<MeshRenderer> bodies = new List<MeshRenderer>();
			public readonly List<TextMeshPro> labels = new List<TextMeshPro>();
			public readonly List<Transform> bonds = new List<Transform>();
			public readonly List<int[]> links = new List<int[]>();
			public bool bondsOn = true;
			public bool labelsOn = true;
			public float gate = 1e6f;
			public float speed = 5f;
			public float bondThick = 0.16f;
			public float labelAlpha = 1f;
		}

		private class Piece
		{
			public Transform t;
			public MeshRenderer r;
			public Vector3 v;
			public float life;
			public Color c;
			public Vector3 axis;
			public float spin;
			public float phase;
			public float sway;
			public float max;
			public Vector3 size;
			public bool spark;
			public Quaternion rot;
		}

		private class WriteRow
		{
			public Image bg;
			public Image stroke;
			public TextMeshProUGUI value;
		}

		private class TableRow
		{
			public Image bg;
			public Image stroke;
			public int key;
		}

		private class CollCard
		{
			public Image bg;
			public Image stroke;
			public TextMeshProUGUI text;
		}

		private class DefCard
		{
			public Image bg;
			public Image stroke;
		}

		private class Ball3
		{
			public Transform root;
			public MeshRenderer body;
			public Transform glow;
			public MeshRenderer glowR;
			public float size;
		}

		private class CountRow
		{
			public GameObject go;
			public Image dot;
			public TextMeshProUGUI label;
			public TextMeshProUGUI value;
		}

		private class Nucleon
		{
			public MeshRenderer r;
			public Vector3 target;
			public bool on;
			public bool dying;
			public float flash;
		}

		private class TaskCell
		{
			public TextMeshProUGUI value;
			public Image bg;
			public Image stroke;
			public int v;
		}

		private class Cube
		{
			public Transform t;
			public MeshRenderer r;
			public TextMeshPro text;
			public float lift;
		}

		private class CaseRow
		{
			public TextMeshProUGUI msg;
			public List<Pill> opts = new List<Pill>();
		}

		private class Flip
		{
			public Image bg;
			public Image stroke;
			public TextMeshProUGUI text;
			public bool open;
			public int si;
		}

		private class Pill
		{
			public Button button;
			public Image fill;
			public Image stroke;
			public TextMeshProUGUI label;
			public CanvasGroup group;
			public int style;
		}

		private class TabCard
		{
			public Image bg;
			public Image stroke;
			public Image glow;
			public Image tagBg;
			public TextMeshProUGUI title;
			public TextMeshProUGUI tag;
			public TextMeshProUGUI sub;
			public TextMeshProUGUI chevron;
		}

		private class PauseButton
		{
			public Image icon;
			public TextMeshProUGUI label;
		}

		private class SwitchRow
		{
			public Image track;
			public RectTransform knob;
			public TextMeshProUGUI state;
		}

		private class Stepper
		{
			public TextMeshProUGUI value;
			public Pill minus;
			public Pill plus;
		}

		private class Notation
		{
			public TextMeshProUGUI a;
			public TextMeshProUGUI z;
			public TextMeshProUGUI sym;
		}

		private class Fact
		{
			public TextMeshProUGUI value;
		}

		private struct StageLight
		{
			public Light light;
			public float local;
			public float strength;
		}
	}

	public partial class ElementsLab
	{
		[Header("Stage")]
		[Range(0.3f, 2f)] public float stageScale = 1f;
		public Vector3 stageOffset = Vector3.zero;
		/// <summary>
		/// viewTilt is the base stage tilt in degrees; CurrentTilt scales or zeroes it per tab and
		/// mode.
		/// </summary>
		[Range(0, 80)] public float viewTilt = 14f;
		public bool showStars = true;
		public bool showBackdrop = true;
		public bool addStageLights = true;
		[Range(0, 4)] public float lightIntensity = 1f;
		[Range(0, 3)] public float glowStrength = 1f;
		[Range(0.05f, 1.5f)] public float spinSpeed = 0.25f;
		[Tooltip("Camera always turns and zooms around this section's Target")]
		public bool orbitAroundTarget = true;

		[Header("Background")]
		public Color backgroundTop = new Color(0.22f, 0.36f, 0.5f, 1);
		public Color backgroundBottom = new Color(0.05f, 0.10f, 0.18f, 1);
		[Range(0, 1.5f)] public float starBrightness = 0.3f;

		[Header("Screen")]
		public float panelTop = 128f;
		public float panelBottom = 128f;
		public float panelSide = 24f;
		public float panelGap = 16f;
		public float leftPanelWidth = 360f;
		public float rightPanelWidth = 400f;
		public int canvasSortingOrder = 5;

		/// <summary>
		/// _fit is set by FitToFreeArea and starts at 1, so the stage has unit fit before the first
		/// refit.
		/// </summary>
		private float _fit = 1f;
		/// <summary>
		/// _face is replaced on each refit and stays identity until the first one.
		/// </summary>
		private Quaternion _face = Quaternion.identity;
	}
}
