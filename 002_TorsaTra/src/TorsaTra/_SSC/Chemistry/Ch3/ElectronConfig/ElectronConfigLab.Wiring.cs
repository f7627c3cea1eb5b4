using System;
using Script.NewInputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.ElectronConfig
{
	public partial class ElectronConfigLab : MonoBehaviour
	{
		void Rule(Transform parent, Color c, float height = 1f)
		{
			// _fresh is read right after UiRect, before any other node is made, so it reflects
			// whether this rule was just created. On a kept node only the components are ensured,
			// and its saved size and colour stay as they are.
			var r = UiRect("Rule", parent);
			var fresh = _fresh;
			var le = Get<LayoutElement>(r.gameObject);
			var img = Get<Image>(r.gameObject);
			if (!fresh) return;
			le.minHeight = le.preferredHeight = height;
			img.color = c;
			img.raycastTarget = false;
		}

		/// <summary>
		/// Builds or reuses a vertical-only scroll view under host and returns the content rect
		/// that children should be added to.
		/// </summary>
		RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad, float spacing)
		{
			// This must be checked before Get<ScrollRect> below, which would otherwise supply the
			// component and make every build look like a reuse.
			var fresh = host.GetComponent<ScrollRect>() == null;
			// A ScrollRect only receives drags through a raycast target, so a fully transparent
			// Image is added when the host has no graphic.
			if (host.GetComponent<Graphic>() == null)
				host.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
			sr = Get<ScrollRect>(host.gameObject);

			var vp = UiRect("Viewport", host);
			// This captures whether the viewport was just created. The content's own state is read
			// separately after its UiRect call.
			var first = _fresh;
			Get<RectMask2D>(vp.gameObject);
			if (first) Stretch(vp, 0f, 0f, 0f, 0f);

			var content = UiRect("Content", vp);
			if (_fresh)
			{
				content.anchorMin = new Vector2(0f, 1f);
				content.anchorMax = new Vector2(1f, 1f);
				content.pivot = new Vector2(0.5f, 1f);
				content.sizeDelta = Vector2.zero;
				content.anchoredPosition = Vector2.zero;
				var vl = VLayout(content, spacing, pad);
				vl.childAlignment = TextAnchor.UpperLeft;
				// The content grows to its preferred height, and that height is what the
				// ScrollRect scrolls over.
				Get<ContentSizeFitter>(content.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			}

			// A ScrollRect kept from an earlier build keeps its settings; viewport
			// and content are wired every time.
			if (fresh)
			{
				sr.horizontal = false;
				sr.vertical = true;
				sr.movementType = ScrollRect.MovementType.Clamped;
				sr.inertia = true;
				// No scrollbar.
				sr.verticalScrollbar = null;
			}
			sr.viewport = vp;
			sr.content = content;
			// Smooth scrolling.
			Get<AtomicModel.AtomicSmoothScroll>(host.gameObject);
			return content;
		}

		RectTransform UiRect(string objName, Transform parent, bool keep = true)
			=> (RectTransform)Make(objName, parent, true, keep).transform;

		static void Stretch(RectTransform rt, float l, float b, float r, float t)
		{
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.one;
			rt.pivot = new Vector2(0.5f, 0.5f);
			rt.offsetMin = new Vector2(l, b);
			rt.offsetMax = new Vector2(-r, -t);
		}

		static void Flex(GameObject go, float w = 1f)
		{
			var le = Get<LayoutElement>(go);
			le.flexibleWidth = w;
			le.preferredWidth = 0f;
		}

		static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
		{
			var vl = Get<VerticalLayoutGroup>(rt.gameObject);
			vl.spacing = spacing;
			vl.padding = pad;
			vl.childControlWidth = vl.childControlHeight = true;
			vl.childForceExpandWidth = true;
			vl.childForceExpandHeight = false;
			return vl;
		}

		/// <summary>
		/// _fresh is restored after the layout setup, so the caller sees whether this column itself
		/// was new.
		/// </summary>
		RectTransform VBox(Transform parent, float spacing, string objName = "Column")
		{
			var rt = UiRect(objName, parent);
			var first = _fresh;
			if (first) VLayout(rt, spacing, new RectOffset()).childAlignment = TextAnchor.UpperLeft;
			_fresh = first;
			return rt;
		}

		RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
		{
			var rt = UiRect(objName, parent);
			var fresh = _fresh;
			var hl = Get<HorizontalLayoutGroup>(rt.gameObject);
			if (fresh)
			{
				hl.spacing = spacing;
				hl.childAlignment = align;
				hl.childControlWidth = hl.childControlHeight = true;
				hl.childForceExpandWidth = false;
				hl.childForceExpandHeight = false;
			}
			// The value read right after UiRect is put back, so the caller tests this row's
			// freshness and not some later state.
			_fresh = fresh;
			return rt;
		}

		/// <summary>
		/// Sizes apply only when w or h is positive; zero or a negative value leaves that axis to
		/// the layout.
		/// </summary>
		Image Plain(Transform parent, string objName, Color c, float w, float h, float radius)
		{
			var rt = UiRect(objName, parent);
			var first = _fresh;
			var img = Get<Image>(rt.gameObject);
			if (first)
			{
				// Rounded shapes are one 9-sliced sprite, scaled to the radius.
				img.sprite = Round;
				img.type = Image.Type.Sliced;
				// A smaller multiplier draws the sliced corners larger. A radius of 16 gives 32/16
				// = 2 with the 32-unit base. Radii below 1 are treated as 1, which also avoids
				// dividing by zero.
				img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1f, radius);
				img.color = c;
				img.raycastTarget = false;
				var le = Get<LayoutElement>(rt.gameObject);
				if (w > 0f) le.minWidth = le.preferredWidth = w;
				if (h > 0f) le.minHeight = le.preferredHeight = h;
			}
			_fresh = first;
			return img;
		}

		/// <summary>
		/// Anti-aliased rounded rectangle for a 9-slice sprite: a (2r+4)px square
		/// with radius-r corners and a 1px AA fringe, optionally only a stroke.
		/// White, alpha = coverage; the image colour tints it.
		/// </summary>
		static Texture2D RoundTexture(int r, float stroke)
		{
			// For r = 14, s = 32: two corner radii plus a 4px straight centre that the 9-slice
			// stretches.
			var s = r * 2 + 4;
			var t = new Texture2D(s, s, TextureFormat.RGBA32, false)
			{
				wrapMode = TextureWrapMode.Clamp,
				filterMode = FilterMode.Bilinear,
				name = "ConfigRound"
			};
			var px = new Color[s * s];
			var half = s * 0.5f;
			for (var y = 0; y < s; y++)
				for (var x = 0; x < s; x++)
				{
					// dx and dy are each pixel's distance past the inner straight region. Together
					// with the next line they form a signed distance to the rounded box, with d <
					// 0 inside and d = 0 on the edge.
					var dx = Mathf.Abs(x + 0.5f - half) - (half - r);
					var dy = Mathf.Abs(y + 0.5f - half) - (half - r);
					var d = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) +
						Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f)) + Mathf.Min(Mathf.Max(dx, dy), 0f) - r;
					// Alpha is coverage over one pixel. It is 1 at d <= -0.5, 0.5 on the edge, and
					// 0 at d >= 0.5.
					var a = Mathf.Clamp01(0.5f - d);
					// Pixels deeper inside than the stroke width fade out, which leaves only a
					// ring about `stroke` pixels wide.
					if (stroke > 0f) a *= Mathf.Clamp01(0.5f + d + stroke);
					px[y * s + x] = new Color(1f, 1f, 1f, a);
				}
			t.SetPixels(px);
			t.Apply(false, false);
			return t;
		}

		/// <summary>
		/// A rim just inside a rounded card's edge: a bright rim fading inward
		/// along the top half, a faint dark shade along the bottom half.
		/// </summary>
		static Texture2D BevelTexture()
		{
			// 68 = 2 * 32 + 4, so the texture has radius-32 corners around a 4px stretchable
			// centre, in the same layout as RoundTexture.
			var s = 68;
			var t = new Texture2D(s, s, TextureFormat.RGBA32, false)
			{
				wrapMode = TextureWrapMode.Clamp,
				filterMode = FilterMode.Bilinear,
				name = "ConfigBevel"
			};
			var px = new Color[s * s];
			var f32 = (float)s;
			for (var y = 0; y < s; y++)
				for (var x = 0; x < s; x++)
				{
					var dx = Mathf.Abs(x + 0.5f - f32 * 0.5f) - (f32 * 0.5f - 32f);
					var dy = Mathf.Abs(y + 0.5f - f32 * 0.5f) - (f32 * 0.5f - 32f);
					var d = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) +
						Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f)) + Mathf.Min(Mathf.Max(dx, dy), 0f) - 32f;
					var a = Mathf.Clamp01(0.5f - d);
					var inset = Mathf.Max(0f, -d); // 0 at the edge, rising inward
					// Rows above the centre give edge > 0, and the texture's y runs upward, so the
					// upper half is lit and the lower half shaded. edge is clamped to [-1, 1] over
					// the 32px corner band.
					var edge = Mathf.Clamp((y + 0.5f - f32 * 0.5f) / 32f, -1f, 1f);
					Color c;
					if (edge > 0f) // lit (top edge): tight bright rim + a blurred halo
					{
						var hl = 0.34f * Mathf.Exp(-inset / 3.5f) + 0.08f * Mathf.Exp(-inset / 14f);
						c = new Color(1f, 1f, 1f, hl * Mathf.SmoothStep(0f, 1f, edge) * a);
					}
					else
					{
						var sh = 0.4f * Mathf.Exp(-inset / 5f);
						c = new Color(0f, 0.01f, 0.05f, sh * Mathf.SmoothStep(0f, 1f, -edge) * a);
					}
					px[y * s + x] = c;
				}
			t.SetPixels(px);
			t.Apply(false, false);
			return t;
		}

		/// <summary>
		/// Rounded white band fading out from left to right, for a card's
		/// illuminated inner edge.
		/// </summary>
		static Texture2D CardGlowTexture()
		{
			var t = new Texture2D(256, 64, TextureFormat.RGBA32, false)
			{
				wrapMode = TextureWrapMode.Clamp,
				filterMode = FilterMode.Bilinear,
				name = "ConfigCardGlow"
			};
			var px = new Color[256 * 64];
			for (var y = 0; y < 64; y++)
				for (var x = 0; x < 256; x++)
				{
					// 114 + 14 = 128 and 18 + 14 = 32, so the rounded band fills the whole 256x64
					// texture with radius-14 corners.
					var dx = Mathf.Abs(x + 0.5f - 128f) - 114f;
					var dy = Mathf.Abs(y + 0.5f - 32f) - 18f;
					var d = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) +
						Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f)) + Mathf.Min(Mathf.Max(dx, dy), 0f) - 14f;
					var a = Mathf.Clamp01(0.5f - d);
					// This falls from 1 at x = 0 to 0 at x = 255, so the right end of the glow is
					// fully transparent.
					var fall = Mathf.Pow(1f - x / 255f, 1.6f);
					px[y * 256 + x] = new Color(1f, 1f, 1f, a * fall * 0.32f);
				}
			t.SetPixels(px);
			t.Apply(false, false);
			return t;
		}

		/// <summary>
		/// Adds this component to every node of a loaded scene that carries one
		/// of the parts' models.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
		static void Hook()
		{
			// Removing the handler first keeps it to a single subscription if Hook runs more than
			// once.
			SceneManager.sceneLoaded -= OnSceneLoaded;
			SceneManager.sceneLoaded += OnSceneLoaded;
			// Scenes that are already loaded.
			for (var i = 0; i < SceneManager.sceneCount; i++)
				Attach(SceneManager.GetSceneAt(i));
		}

		static void OnSceneLoaded(Scene scene, LoadSceneMode mode) => Attach(scene);

		/// <summary>
		/// The tab a content node renders, or -1 when the node carries no model.
		/// Keyed by name AND a "Target" child, so a same-named caption or stray label can
		/// never be mistaken for a component host.
		/// </summary>
		public static int PartOf(Transform t)
		{
			if (!t || !t.Find("Target")) return -1;
			// Array.IndexOf gives -1 when the name is not one of PartObjects.
			return Array.IndexOf(PartObjects, t.name);
		}

		static void Attach(Scene scene)
		{
			if (!scene.isLoaded) return;
			foreach (var root in scene.GetRootGameObjects())
				foreach (var t in root.GetComponentsInChildren<Transform>(true))
				{
					var p = PartOf(t);
					// An existing component is left as it is, so a host never receives a second
					// lab.
					if (p >= 0 && !t.GetComponent<ElectronConfigLab>())
						t.gameObject.AddComponent<ElectronConfigLab>().part = p;
				}
		}

		/// <summary>
		/// An out-of-range part is drawn as the atom (0) or the exception model (3).
		/// </summary>
		int Part => Mathf.Clamp(part, 0, 3);

		/// <summary>
		/// Takes the part from the host node, so a copied component cannot drift
		/// from its own model.
		/// </summary>
		void SyncPart()
		{
			var own = PartOf(transform);
			// A node not recognised by PartOf keeps its serialized part.
			if (own >= 0) part = own;
		}

		// ---- Cameras --------------------------------------------------------

		Camera Cam => _cam = _cam && _cam.isActiveAndEnabled ? _cam : Camera.main;

		/// <summary>
		/// In play mode, a camera panner on the same object orbits around the
		/// screen centre when orbiting around the target is asked for.
		/// </summary>
		void Awake()
		{
			if (!Application.isPlaying) return;
			var p = GetComponent<CameraPanner>();
			if (p && orbitAroundTarget) p.rotateAround = CameraPanner.RotationPivot.ScreenCenter;
		}

		void OnEnable()
		{
			SyncPart();
			EnsureBuilt();
			// OpenTab always opens Part, the only model this component builds.
			OpenTab(Part);
			ApplyJump();
		}

		/// <summary>
		/// The Editor executes on assembly reload (delayCall) while the deserialized
		/// object graph is still being linked: a renderer's sharedMaterial may come
		/// back missing, and material/mesh writes made there are discarded. Re-run
		/// the enable pass one tick later (skipped if the component was disabled).
		/// </summary>
		void DeferredEnable()
		{
			if (!this || !isActiveAndEnabled || Application.isPlaying) return;
			SyncPart();
			EnsureBuilt();
			OpenTab(Part);
		}

		void OnDisable()
		{
			if (_uiRoot && Application.isPlaying) ShowTip(null);
		}

		void OnDestroy()
		{
			// Assets and objects created by this component are destroyed with it.
			foreach (var o in _owned) if (o) Zap(o);
			_owned.Clear();
			_built = false;
		}

		// Play: deferred destroy. Edit: immediate.
		static void Zap(UnityEngine.Object o)
		{
			if (!o) return;
			if (Application.isPlaying) Destroy(o);
			else DestroyImmediate(o);
		}

		/// <summary>
		/// Keeps an assigned font; otherwise takes the first loaded TMP font
		/// asset whose name contains "SUTOM".
		/// </summary>
		void ResolveFont()
		{
			if (banglaFont) return;
			var fonts = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
			foreach (var t in fonts)
				if (t && t.name.Contains("SUTOM"))
				{
					banglaFont = t;
					return;
				}
		}

		void ClearBuilt()
		{
			DropGuide();
			// Only children flagged DontSave or DontSaveInBuild are treated as generated and
			// removed. Other children and the host itself stay.
			foreach (var t in GetComponentsInChildren<Transform>(true))
				if (t && t != transform && (t.gameObject.hideFlags & (HideFlags.DontSave | HideFlags.DontSaveInBuild)) != 0)
					Zap(t.gameObject);
			foreach (var o in _owned) if (o) Zap(o);
			_owned.Clear();
			_assets.Clear();
			_occ.Clear();
			_billboards.Clear();
			_lights.Clear();
			_widths.Clear();
			_tabCards.Clear();
			_pauseBtns.Clear();
			_tiles.Clear();
			_orbRows.Clear();
			_atomModes.Clear();
			_nBtns.Clear();
			_exBtns.Clear();
			for (var i = 0; i < 4; i++)
			{
				_ctrlRoots[i] = null;
				_panes[i] = null;
			}
		}

		void EnsureBuilt()
		{
			// A build counts as done only while its stage, view and UI root still exist. If any of
			// them has been destroyed, everything is rebuilt.
			if (_built && _stage && _view && _uiRoot) return;
			ClearBuilt();
			ResolveFont();
			_layer = gameObject.layer;
			_sceneChanged = false;
			// Content saved by an older build is dropped and regenerated once.
			_upgrade = buildVersion < 4;
			if (buildVersion < 4) DropPersisted();
			BuildStage();
			BuildUI();
			Ch3Layout.Polish(_uiRoot);
			_built = true;
			// The version is raised only in edit mode, where _sceneChanged marks the scene so the
			// regenerated content is saved once. Play mode keeps the old version and regenerates
			// again on every build.
			if (_upgrade && !Application.isPlaying)
			{
				buildVersion = 4;
				_sceneChanged = true;
			}
			_upgrade = false;
		}

		/// <summary>
		/// Removes the generated nodes an older build saved with the scene, so the
		/// build can regenerate them.
		/// </summary>
		void DropPersisted()
		{
			foreach (var name in new[] { UiName, "Sky", "Target/Electron Config Stage" })
			{
				var node = transform.Find(name);
				// DestroyImmediate is used so a regenerated node of the same name cannot be found
				// by the build that follows in this same call.
				if (node) DestroyImmediate(node.gameObject);
			}
		}

		// ---- Stage geometry ---------------------------------------------------

		void BuildStage()
		{
			var target = transform.Find("Target");
			_stage = Node(StageName, target ? target : transform).transform;
			// Backdrop and Stars left under the stage by an older build are removed.
			foreach (var stale in new[] { "Backdrop", "Stars" })
			{
				var old = _stage.Find(stale);
				if (old)
				{
					Zap(old.gameObject);
					_sceneChanged = true;
				}
			}

			_sky = Node("Sky", transform).transform; // beside the stage, not under it
			BuildBackdrop(_sky);

			_view = Node("View", _stage).transform;
			if (addStageLights)
			{
				AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
				AddLight(_view, "Rim Light", new Vector3(-10f, -6f, 8f), Hex("88aaff"), 0.55f);
				AddLight(_view, "Fill Light", new Vector3(0f, 3f, -14f), Hex("ffe8d6"), 0.4f);
			}

			switch (Part)
			{
				case 0: BuildAtom(); break;
				case 1: BuildShells(); break;
				case 2: BuildOrder(); break;
				default: BuildExcept(); break;
			}
		}

		void BuildControls(Transform content)
		{
			switch (Part)
			{
				case 0: BuildAtomControls(content); break;
				case 1: BuildShellControls(content); break;
				case 2: BuildOrderControls(content); break;
				default: BuildExceptControls(content); break;
			}
		}

		void BuildInfo(Transform content)
		{
			switch (Part)
			{
				case 0: BuildAtomInfo(content); break;
				case 1: BuildShellInfo(content); break;
				case 2: BuildOrderInfo(content); break;
				default: BuildExceptInfo(content); break;
			}
		}

		// ---- Tabs -------------------------------------------------------------

		void OpenTab(int t)
		{
			ResetModels();
			// The argument is not used; the tab always follows this component's own Part.
			_tab = Part;
			if (_atom) _atom.gameObject.SetActive(_tab == 0);
			if (_shellRoot) _shellRoot.gameObject.SetActive(_tab == 1);
			if (_orderRoot) _orderRoot.gameObject.SetActive(_tab == 2);
			if (_exRoot) _exRoot.gameObject.SetActive(_tab == 3);
			ShowModeUI(_tab);
			SetText(_hint, _tab == 0 ? "মডেল ঘোরান · জুম করুন · যেকোনো ইলেকট্রনে চাপুন"
				: _tab == 2 ? "3D ছকের যেকোনো অরবিটালে চাপুন" : "মডেল ঘোরান · জুম করুন");
			if (_inputScroll) _inputScroll.verticalNormalizedPosition = 1f;
			UpdateBadge();
			RefitSoon(); // the panels reflowed: fit and framing wait for the new geometry
			ApplyStage(0f); // snap, no easing
		}

		void ResetModels()
		{
			_paused = false;
			UpdatePauseUI();
			_pendingT = 0f;
			HideFlash();
			ShowTip(null);
			switch (Part)
			{
				case 0: ResetAtom(); break;
				case 1: ResetShells(); break;
				case 2: ResetOrder(); break;
				default: ResetExcept(); break;
			}
		}

		void UpdateBadge()
		{
			string text;
			switch (_tab)
			{
				case 0:
					if (_atomMode == AtomMode.Mystery && !_mysDone) text = "রহস্য মৌল · ?";
					else if (_atomMode == AtomMode.Practice)
						text = "নিজে বসান · " + ElectronConfigContent.Sym[_prZ] + " (" +
							ElectronConfigContent.Bn(_prZ) + ")";
					else text = ElectronConfigContent.Sym[_z] + " · " + ElectronConfigContent.Bn(_z) +
						"টি প্রোটন, " + ElectronConfigContent.Bn(_z) + "টি ইলেকট্রন";
					break;
				case 1: text = ElectronConfigContent.Shell[_shellN] + " শক্তিস্তর · উপশক্তিস্তর " +
					ElectronConfigContent.Bn(_shellN) + "টি"; break;
				case 2: text = "অরবিটালের শক্তিক্রম · চিত্র 3.04"; break;
				default: text = (_exZ == 24 ? "ক্রোমিয়াম" : "কপার") + " · " +
					ElectronConfigContent.Sym[_exZ] + " (" + ElectronConfigContent.Bn(_exZ) + ")"; break;
			}
			SetText(_badge, text);
		}

		/// <summary>Refits over the next few frames, once the layout has settled.</summary>
		void RefitSoon() => _fitFrames = 6;

		// ---- Frames ----------------------------------------------------------

		void Update()
		{
			if (!_built) return;
			if (!Application.isPlaying)
			{
				// Edit mode: only keep the stage framed.
				ApplyStage(0f);
				return;
			}
			GuideTick();
			// The frame step is capped at 0.05 s, so a hitch cannot jump the animations.
			var raw = Mathf.Min(Time.deltaTime, 0.05f);
			var dt = _paused ? 0f : raw;
			TwinkleStars(Time.time);
			if (_flashT > 0f)
			{
				// The flash and pending timers run on raw time, so they still expire while the
				// model is paused.
				_flashT -= raw;
				if (_flashT <= 0f) HideFlash();
			}
			if (_pendingT > 0f)
			{
				_pendingT -= raw;
				// The pending element is applied only if the atom tab is still showing.
				if (_pendingT <= 0f && _tab == 0) SetZ(_pendingZ);
			}
			switch (_tab)
			{
				case 0: UpdateAtom(dt); break;
				case 1: UpdateShells(dt); break;
				case 2: UpdateOrder(dt); break;
				default: UpdateExcept(dt); break;
			}
			HandlePointer();
			var screen = new Vector2(Screen.width, Screen.height);
			if (screen != _lastScreen)
			{
				_lastScreen = screen;
				RefitSoon();
			}
			ApplyStage(raw);
		}

		void LateUpdate()
		{
			if (!_built) return;
			if (Application.isPlaying) Ch3Layout.KeepCaptions(_mid);
			// Placed after the stage has moved this frame, so labels do not lag behind.
			if (_tab == 0) PlaceShellLabels();
			// Keep the backdrop exactly at the stage.
			if (_sky && _stage) _sky.position = _stage.position;
			FaceCamera();
		}

		/// <summary>
		/// A press that turns into a drag (beyond the jitter slack) is dropped:
		/// the models only answer a clean tap.
		/// </summary>
		void HandlePointer()
		{
			var p = Pointer.current;
			if (p == null) return;
			if (p.press.wasPressedThisFrame)
			{
				// A press that starts over the UI is never treated as a model tap.
				_down = !OverUI();
				_downPos = p.position.ReadValue();
			}
			if (!p.press.wasReleasedThisFrame || !_down) return;
			_down = false;
			var pos = p.position.ReadValue();
			// The slack scales with screen height, for example 8px at 1080 and 16px at 2160.
			var slack = 8f * Screen.height / 1080f;
			if ((pos - _downPos).sqrMagnitude > slack * slack) return;
			if (_tab == 0) AtomClick(pos);
			else if (_tab == 2) OrderClick(pos);
		}

		static bool OverUI() => EventSystem.current && (EventSystem.current.IsPointerOverGameObject()
				|| Touchscreen.current is { } t && t.primaryTouch.press.isPressed
				&& EventSystem.current.IsPointerOverGameObject(t.primaryTouch.touchId.ReadValue()));

		// ---- Size-to-fit ------

		/// <summary>
		/// Half-extents of the active tab's model in stage units.
		/// </summary>
		void ContentExtents(out float hw, out float hh)
		{
			switch (_tab)
			{
				case 0: // the outer shell at this tilt
					hw = 6.4f;
					hh = 6.2f * Mathf.Sin(atomTilt * Mathf.Deg2Rad) + 1.6f;
					break;
				case 1: // n rows, up to 2n-1 cells wide, plus the labels
					// With _shellN = 3 this gives 5 columns for the widest row of cells.
					var ncol = 2 * (_shellN - 1) + 1;
					hw = ncol * CellGap * 0.5f + 2.6f;
					hh = _shellN * RowGap * 0.5f + 1.2f;
					break;
				case 2: // orbital boxes up the chart
					hw = 4.4f;
					hh = 5.2f;
					break;
				default:
					hw = 6.2f;
					hh = 3.9f;
					break;
			}
		}

		void ApplyStage(float dt)
		{
			if (!_stage || !_view) return;
			if (Application.isPlaying) Ch3Layout.CenterOnArea(this, _mid);
			var cam = Cam;
			if (cam)
			{
				if (_fitFrames > 0 || !Application.isPlaying)
				{
					if (_fitFrames > 0) _fitFrames--;
					FitToFreeArea(cam);
				}
			}
			// Atom: tilted by atomTilt; the other models: a slight fixed angle.
			var local = _tab == 0 ? Quaternion.Euler(-atomTilt, 0f, 0f)
										: Quaternion.Euler(6f, -10f, 0f);
			_view.rotation = _face * local;
			_view.position = _stage.position + _face * stageOffset;
			// Dividing by the parent's scale makes the view's world scale equal _fit * stageScale,
			// whatever the scale of the host. The divisor is kept at 0.0001 or more so it is never
			// zero.
			var parentScale = Mathf.Max(0.0001f, _stage.lossyScale.x);
			var target = _fit * stageScale;
			_view.localScale = Vector3.one * (target / parentScale);
			UpdateLights(target);
			UpdateWidths(target);
		}

		/// <summary>
		/// Sets the fit scale so the active model fills the screen area left
		/// free by the panels (the whole camera rect when none is reported).
		/// </summary>
		void FitToFreeArea(Camera cam)
		{
			var cam_t = cam.transform;
			var goal = _stage.position;
			// The distance is kept positive so a stage at or behind the camera still yields a
			// finite fit.
			var depth = Mathf.Max(0.05f, Vector3.Dot(goal - cam_t.position, cam_t.forward));
			_face = Quaternion.LookRotation(cam_t.forward, cam_t.up);

			var frame = cam.pixelRect;
			var left = frame.xMin;
			var right = frame.xMax;
			var bottom = frame.yMin;
			var top = frame.yMax;
			// Canvases are flushed first, so the free rect reflects panels that were reflowed this
			// frame.
			Canvas.ForceUpdateCanvases();
			if (Ch3Layout.FreeRect(_mid, out var free))
			{
				left = free.xMin;
				right = free.xMax;
				bottom = free.yMin;
				top = free.yMax;
			}

			// Each side is kept at 50px or more, which keeps the fit positive when the panels
			// leave almost no room.
			var availW = Mathf.Max(50f, right - left);
			var availH = Mathf.Max(50f, top - bottom - 60f); // room for the badge/hint
			var factor = cam.orthographic ? cam.orthographicSize / depth
				: Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
			// This is world units per screen pixel at the stage depth. For a 60° FOV, depth 10 and
			// a 1080px frame: 10 * 0.577 / 540 ≈ 0.0107.
			var pxPerUnitScale = depth * factor / (frame.height * 0.5f);
			ContentExtents(out var hw, out var hh);
			// The smaller of the height and width fits is used, so the model fits both ways. The
			// 0.94 factor leaves a 6% margin.
			_fit = Mathf.Min(availH * 0.5f * pxPerUnitScale / hh,
							availW * 0.5f * pxPerUnitScale / hw) * 0.94f;
		}
	}
}
