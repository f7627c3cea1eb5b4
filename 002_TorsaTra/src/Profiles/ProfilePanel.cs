/*
 * Drives the profile screen through one load, edit and save cycle each time it opens. OnEnable
 * bumps a session counter, resets state and starts LoadAsync. LoadAsync fetches the user and fills
 * the fields, then loads the division, district and thana lists in turn while the avatar loads
 * alongside. Edits go through OnEdited and Refresh, which compare the form with the loaded user to
 * choose Idle or Dirty and to enable Save. SaveAsync validates with TryBuildForm, sends the form
 * and any pending photo, then re-fetches and refills. Each ProfileApi result is checked against
 * the session captured at the call, so work started before a close or reopen is dropped.
 */
using System;
using System.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Profiles
{
    /// <summary>
    /// The Profile screen: the single place a student reads and edits their own account,
    /// and the gateway to uploading the photo that replaces the initial avatar everywhere.
    ///
    /// Every edit is held here until Save, which sends the whole form. Closing the panel
    /// discards the pending crop, so it never leaves a half-applied photo behind.
    /// </summary>
    public class ProfilePanel : MonoBehaviour
    {
        /// <summary>
        /// The status is Loading until the first fetch lands. Refresh only moves between Idle and
        /// Dirty, so Saving, Saved and Failed stay on screen until SetStatus or OnEdited replaces
        /// them.
        /// </summary>
        enum Status { Loading, Idle, Dirty, Saving, Saved, Failed }

        /// <summary>
        /// Gap left above a field when ScrollIntoView brings it into view, in content units.
        /// </summary>
        const float ScrollMargin = 24f;
        /// <summary>
        /// Length in seconds of the delete box's scale-up animation.
        /// </summary>
        const float DeletePopSeconds = 0.35f;

        [Header("Chrome")]
        [SerializeField] Button closeButton;
        [SerializeField] Button backdropButton;
        [SerializeField] GameObject busyShield;

        [Header("Identity and photo")]
        [SerializeField] Image avatarImage;
        [SerializeField] GameObject avatarFallback;
        [SerializeField] Button uploadButton;
        [SerializeField] TMP_Text photoMessage;
        [SerializeField] TMP_Text nameLabel;
        [SerializeField] TMP_Text roleLabel;
        [SerializeField] PhotoCropper cropper;

        [Header("Form")]
        [SerializeField] ScrollRect scroll;
        [SerializeField] ProfileField nameField;
        [SerializeField] ProfileField mobileField;
        [SerializeField] ProfileField emailField;
        [SerializeField] ProfileField usernameField;
        [SerializeField] ProfileField instituteField;
        [SerializeField] ProfileField addressField;
        [SerializeField] ProfileSelect divisionSelect;
        [SerializeField] ProfileSelect districtSelect;
        [SerializeField] ProfileSelect thanaSelect;
        [SerializeField] Button passwordToggle;
        [SerializeField] RectTransform passwordArrow;
        [SerializeField] GameObject passwordGroup;
        [SerializeField] ProfileField currentPasswordField;
        [SerializeField] ProfileField newPasswordField;

        [Header("Footer")]
        [SerializeField] Button saveButton;
        [SerializeField] TMP_Text statusLabel;
        /// <summary>
        /// Neutral is used for progress and idle text, success for Saved and a ready photo, and
        /// error for failures.
        /// </summary>
        [SerializeField] Color neutralColor = new(0.61f, 0.76f, 0.94f, 1f);
        [SerializeField] Color successColor = new(0.45f, 0.90f, 0.62f, 1f);
        [SerializeField] Color errorColor = new(1f, 0.56f, 0.56f, 1f);

        [Header("Delete account")]
        [SerializeField] Button deleteButton;
        [SerializeField] GameObject deletePanel;
        [SerializeField] RectTransform deleteBox;

        /// <summary>
        /// The user as last fetched. It is null while loading or after a failed fetch, and IsDirty,
        /// SaveAsync and RenderTexts then have nothing to compare, save or label.
        /// </summary>
        SesionManager.UserItem _loaded;
        Status _status;
        /// <summary>
        /// Shown only for Failed, through the default branch of RenderStatus.
        /// </summary>
        string _statusDetail;
        /// <summary>
        /// Bumped on every enable and disable, and async work quits when its captured copy no
        /// longer matches. For example: open sets it to 1, close to 2, reopen to 3. The fetch
        /// started at 1 then returns, sees 3 and is ignored.
        /// </summary>
        int _session;
        /// <summary>
        /// True while a save is in flight; it blocks a second save and photo picking.
        /// </summary>
        bool _busy;
        /// <summary>
        /// Set on the first successful load and never cleared, so it outlives closing and
        /// reopening.
        /// </summary>
        bool _avatarRefreshed;

        /// <summary>
        /// Working location ids, where 0 means none. They start from the loaded user, change with
        /// picks, and IsDirty compares them with the loaded ids.
        /// </summary>
        int _divisionId, _districtId, _thanaId;

        // The cropped photo waiting to be sent. Held here rather than in the store so that
        // backing out of the panel discards it too.
        byte[] _pendingJpeg;
        Sprite _pendingSprite;

        /// <summary>
        /// Kept so that a repeated open can kill the running scale animation, and so can OnDisable.
        /// </summary>
        Tween _deleteTween;

        /// <summary>
        /// Listeners added here last for the component's lifetime, while OnEnable and OnDisable
        /// handle the per-opening subscriptions. usernameField is left out of the Edited list, in
        /// line with IsDirty and the form, which never read it.
        /// </summary>
        void Awake()
        {
            closeButton.onClick.AddListener(Close);
            backdropButton.onClick.AddListener(OnBackdrop);
            uploadButton.onClick.AddListener(OnUploadClicked);
            saveButton.onClick.AddListener(() => SaveAsync());
            passwordToggle.onClick.AddListener(() => SetPasswordGroup(!passwordGroup.activeSelf));
            deleteButton.onClick.AddListener(ShowDelete);

            foreach (ProfileField field in new[] { nameField, mobileField, emailField, instituteField,
                addressField, currentPasswordField, newPasswordField }) field.Edited += OnEdited;

            divisionSelect.Picked += OnDivisionPicked;
            districtSelect.Picked += OnDistrictPicked;
            // A thana pick needs no reload, only OnEdited, which reads the new id back from
            // thanaSelect.
            thanaSelect.Picked += _ => OnEdited();
        }

        /// <summary>
        /// Each opening starts from a blank state: a new session, Loading status, a closed password
        /// group and delete panel, and no errors. Refresh runs before the load, so Save starts
        /// disabled because IsDirty is false while _loaded is null.
        /// </summary>
        void OnEnable()
        {
            Loc.OnTextChanged += RenderTexts;
            AvatarStore.Changed += RenderAvatar;

            _session++;
            _loaded = null;
            _status = Status.Loading;
            _statusDetail = null;
            SetBusy(false);
            SetPasswordGroup(false);
            deletePanel.SetActive(false);
            photoMessage.text = "";
            usernameField.SetText("");
            ClearErrors();
            RenderAvatar();
            RenderTexts();

            Refresh();
            LoadAsync(_session);
        }

        /// <summary>
        /// Bumping the session makes any fetch or save still in flight drop its result.
        /// DiscardPending frees the preview, so an unsaved photo is lost on close.
        /// </summary>
        void OnDisable()
        {
            Loc.OnTextChanged -= RenderTexts;
            AvatarStore.Changed -= RenderAvatar;
            _session++;

            _deleteTween?.Kill();
            DiscardPending();

            // Closed while the crop editor was open: hand the texture back rather than
            // leaving it held forever.
            if (cropper != null) cropper.Dismiss();
        }

        // ---------- loading ----------

        async Task LoadAsync(int session)
        {
            SesionManager.UserItem item = await ProfileApi.FetchAsync();
            if (session != _session) return;

            // A null user means the fetch failed. The panel then stays Failed with _loaded null,
            // which keeps Save disabled.
            if (item == null)
            {
                SetStatus(Status.Failed, ProfileText.Get("profile.status.loadFailed",
                    "Couldn't load your profile. Close and try again."));
                return;
            }

            Fill(item);
            // Idle is set directly because Refresh would leave Loading in place.
            _status = Status.Idle;
            Refresh();

            // Force a fresh photo fetch only the first time the panel opens.
            bool forceAvatar = !_avatarRefreshed;
            _avatarRefreshed = true;
            // The avatar task starts before the location chain and is awaited after it, so the
            // photo and the three lists load side by side.
            Task avatar = AvatarStore.EnsureAsync(item.userPhoto, refresh: forceAvatar);

            await LoadLocationsAsync(session);
            await avatar;
        }

        /// <summary>
        /// Copies the user into every field and resets the working location ids. It runs after the
        /// first load and again after a save. Both password fields are blanked.
        /// </summary>
        void Fill(SesionManager.UserItem item)
        {
            _loaded = item;

            // The name is trimmed once and used for both the field and the header. An empty name
            // leaves the header blank instead of going through MultiLangText.
            string name = (item.nickName ?? "").Trim();
            nameField.SetText(name);
            nameLabel.text = name.Length > 0
                ? Utilities.TextRenderSystem.MultiLangText.Process(name)
                : "";

            mobileField.SetText(item.mobileNo);
            emailField.SetText(item.email);
            usernameField.SetText(item.userName);
            instituteField.SetText(item.userInstituteName);
            addressField.SetText(item.address);

            currentPasswordField.SetText("");
            newPasswordField.SetText("");

            // divisionId is nullable on the user item. Null becomes 0, the "none" value shared
            // with the selects and the validator.
            _divisionId = item.divisionId ?? 0;
            _districtId = item.districtId;
            _thanaId = item.thanaId;
            // Select shows the stored name even before any options are installed.
            divisionSelect.Select(_divisionId, item.divisionName);
            districtSelect.Select(_districtId, item.districtName);
            thanaSelect.Select(_thanaId, item.thanaName);

            // The lower levels stay locked until their parent is known, so a slow location
            // fetch can never be raced into showing names that don't match the saved ids.
            districtSelect.Interactable = false;
            thanaSelect.Interactable = false;

            ClearErrors();
            RenderTexts();
        }

        async Task LoadLocationsAsync(int session)
        {
            // Levels load one after another because each list needs its parent's id. A null list
            // is installed as empty and flagged on that select.
            Choice[] divisions = await ProfileApi.GetDivisionsAsync();
            if (session != _session) return;

            divisionSelect.SetOptions(divisions);
            if (divisions == null)
                divisionSelect.SetError(ProfileText.Get("profile.err.locationLoad", "Couldn't load the list. Try again."));

            // Selecting again after SetOptions swaps the stored name for the option's own label
            // when the id is found.
            divisionSelect.Select(_divisionId, _loaded?.divisionName);
            // A 0 id skips the child load, leaving that select empty and locked. _districtId is
            // read after the district load, so a division picked in the meantime, which zeroes it,
            // stops the thana load.
            if (_divisionId > 0) await LoadDistrictsAsync(_divisionId, session);
            if (_districtId > 0) await LoadThanasAsync(_districtId, session);
        }

        async Task LoadDistrictsAsync(int divisionId, int session)
        {
            // Locked while loading so no pick is made from an old list. The divisionId check drops
            // a reply for a division the user has left. For example, pick 3 and then 5: the reply
            // for 3 arrives, 3 != 5, and it is ignored.
            districtSelect.Interactable = false;
            Choice[] districts = await ProfileApi.GetDistrictsAsync(divisionId);
            if (session != _session || divisionId != _divisionId) return;

            districtSelect.SetOptions(districts);
            if (districts == null)
                districtSelect.SetError(ProfileText.Get("profile.err.locationLoad", "Couldn't load the list. Try again."));

            districtSelect.Select(_districtId, _loaded?.districtName);
            // Stays locked after a failed load, with the error line showing.
            districtSelect.Interactable = districts != null;
        }

        async Task LoadThanasAsync(int districtId, int session)
        {
            thanaSelect.Interactable = false;
            Choice[] thanas = await ProfileApi.GetThanasAsync(districtId);
            // Same guard as the district load: a reply for a district no longer picked is dropped.
            if (session != _session || districtId != _districtId) return;

            thanaSelect.SetOptions(thanas);
            if (thanas == null)
                thanaSelect.SetError(ProfileText.Get("profile.err.locationLoad", "Couldn't load the list. Try again."));

            thanaSelect.Select(_thanaId, _loaded?.thanaName);
            thanaSelect.Interactable = thanas != null;
        }

        void OnDivisionPicked(Choice choice)
        {
            // A new division invalidates both lower levels, so their ids are zeroed and their
            // selects emptied before districts for the new division are requested.
            _divisionId = choice.Id;
            _districtId = 0;
            _thanaId = 0;

            districtSelect.SetOptions(null);
            districtSelect.Clear();
            thanaSelect.SetOptions(null);
            thanaSelect.Clear();
            thanaSelect.Interactable = false;

            // OnEdited runs before the load so Save and the status update at once. It reads
            // thanaSelect.SelectedId, which Clear has just set to 0.
            OnEdited();
            // Not awaited. The reply is checked against the session and _divisionId inside
            // LoadDistrictsAsync.
            _ = LoadDistrictsAsync(choice.Id, _session);
        }

        void OnDistrictPicked(Choice choice)
        {
            // Only the thana depends on the district. LoadThanasAsync locks thanaSelect as soon as
            // it starts.
            _districtId = choice.Id;
            _thanaId = 0;

            thanaSelect.SetOptions(null);
            thanaSelect.Clear();

            OnEdited();
            _ = LoadThanasAsync(choice.Id, _session);
        }

        // ---------- editing ----------

        void OnEdited()
        {
            // The thana id is always taken from the select, since thana picks come straight here.
            // Any edit after Saved or Failed drops back to Idle so Refresh can work out Dirty
            // again.
            _thanaId = thanaSelect.SelectedId;
            if (_status == Status.Saved || _status == Status.Failed) _status = Status.Idle;
            Refresh();
        }

        bool IsDirty()
        {
            // Nothing can be dirty before a user loads. Text is compared trimmed, so extra spaces
            // alone don't count. The mobile number is normalized exactly as in TryBuildForm. A
            // pending photo, or any character in either password field, counts as a change.
            if (_loaded == null) return false;
            return nameField.Text.Trim() != (_loaded.nickName ?? "").Trim()
                || SignUpManager.NormalizePhone(mobileField.Text.Trim()) != (_loaded.mobileNo ?? "").Trim()
                || emailField.Text.Trim() != (_loaded.email ?? "").Trim()
                || instituteField.Text.Trim() != (_loaded.userInstituteName ?? "").Trim()
                || addressField.Text.Trim() != (_loaded.address ?? "").Trim()
                || _divisionId != (_loaded.divisionId ?? 0)
                || _districtId != _loaded.districtId
                || _thanaId != _loaded.thanaId
                || _pendingJpeg != null
                || currentPasswordField.Text.Length > 0
                || newPasswordField.Text.Length > 0;
        }

        void Refresh()
        {
            bool dirty = IsDirty();
            // Save needs both a change and no save in flight.
            saveButton.interactable = dirty && !_busy;

            if (_status == Status.Idle || _status == Status.Dirty)
                _status = dirty ? Status.Dirty : Status.Idle;

            RenderStatus();
        }

        async Task SaveAsync()
        {
            // The busy flag stops a double tap from sending twice. A validation failure returns
            // here after TryBuildForm has marked the fields.
            if (_busy || _loaded == null || !TryBuildForm(out ProfileForm form)) return;

            // If the panel closes mid-save, the result is dropped and _busy stays set until
            // OnEnable clears it on the next open.
            int session = _session;
            SetBusy(true);
            SetStatus(Status.Saving, null);

            // The photo goes with the form; it is null when no crop is pending.
            SaveResult result = await ProfileApi.SaveAsync(form, _pendingJpeg);
            if (session != _session) return;

            SetBusy(false);
            if (!result.Success)
            {
                // A server message is shown after MultiLangText processing, and a blank one falls
                // back to the generic failure line.
                string detail = string.IsNullOrWhiteSpace(result.Message)
                    ? ProfileText.Get("profile.status.failed", "Couldn't save your profile. Check your connection and try again.")
                    : Utilities.TextRenderSystem.MultiLangText.Process(result.Message.Trim());
                SetStatus(Status.Failed, detail);
                return;
            }

            // On success the pending photo is released and the password group folded. "Profile
            // saved" shows while the re-fetch runs.
            DiscardPending();
            photoMessage.text = "";
            SetPasswordGroup(false);
            SetStatus(Status.Saved, null);

            // Re-read so the form, the header and the cached session all show what the
            // server actually stored, then pull the photo again.
            SesionManager.UserItem fresh = await ProfileApi.FetchAsync();
            if (session != _session || fresh == null) return;

            // Fill leaves the status alone, and Refresh won't move it off Saved, so "Profile
            // saved" stays until the next edit.
            Fill(fresh);
            _status = Status.Saved;
            Refresh();
            // The location lists reload without being awaited. The avatar fetch is awaited with
            // refresh set.
            _ = LoadLocationsAsync(session);
            await AvatarStore.EnsureAsync(fresh.userPhoto, refresh: true);
        }

        // Validates the whole form, marking every bad field at once but still scrolling
        // to the first - so one failed attempt shows everything that needs fixing.
        bool TryBuildForm(out ProfileForm form)
        {
            // form stays default on failure, so callers must check the return value.
            form = default;
            RectTransform first = null;
            bool valid = true;

            // Mark also runs for fields with no problem: Describe(None) is null, the same value
            // ClearErrors passes, so old errors clear. first keeps the earliest failure in call
            // order. With a blank name and a bad email, the scroll goes to the name.
            void Mark(RectTransform at, ProfileProblem problem, Action<string> show)
            {
                show(Describe(problem));
                if (problem == ProfileProblem.None) return;
                valid = false;
                first ??= at;
            }

            string fullName = nameField.Text.Trim();
            string mobile = SignUpManager.NormalizePhone(mobileField.Text.Trim());
            string email = emailField.Text.Trim();
            string institute = instituteField.Text.Trim();
            string address = addressField.Text.Trim();
            // Passwords are not trimmed, so spaces count as characters.
            string currentPassword = currentPasswordField.Text;
            string newPassword = newPasswordField.Text;

            Mark(nameField.Rect, ProfileValidator.Name(fullName), nameField.SetError);
            Mark(mobileField.Rect, ProfileValidator.Mobile(mobile), mobileField.SetError);
            Mark(emailField.Rect, ProfileValidator.Email(email), emailField.SetError);
            Mark(instituteField.Rect, ProfileValidator.Institute(institute), instituteField.SetError);
            // Location problems show on the thana select, the level the validator asks for.
            Mark(thanaSelect.Rect, ProfileValidator.Location(_divisionId, _districtId, _thanaId), thanaSelect.SetError);
            Mark(addressField.Rect, ProfileValidator.Address(address), addressField.SetError);

            ProfileProblem passwordProblem = ProfileValidator.CurrentPassword(currentPassword, newPassword);
            ProfileProblem newProblem = ProfileValidator.NewPassword(currentPassword, newPassword);
            // The group opens before marking and scrolling, so a password error never sits in a
            // hidden group with a rect that can't be scrolled to.
            if (passwordProblem != ProfileProblem.None || newProblem != ProfileProblem.None)
                SetPasswordGroup(true);
            Mark(currentPasswordField.Rect, passwordProblem, currentPasswordField.SetError);
            Mark(newPasswordField.Rect, newProblem, newPasswordField.SetError);

            if (!valid)
            {
                // Show the normalized number the server will receive, so a typo with spaces
                // doesn't look like a different phone number.
                mobileField.SetText(mobile);
                SetStatus(Status.Failed, ProfileText.Get("profile.status.fixFields", "Fix the highlighted fields"));
                ScrollIntoView(first);
                return false;
            }

            // For location, only the thana id is sent; the division and district ids are not part
            // of the form.
            mobileField.SetText(mobile);
            form = new ProfileForm
            {
                NickName = fullName,
                MobileNo = mobile,
                Email = email,
                Address = address,
                InstituteName = institute,
                ThanaId = _thanaId,
                CurrentPassword = currentPassword,
                NewPassword = newPassword
            };
            return true;
        }

        /// <summary>
        /// None falls to default and returns null. The formatted texts carry the validator's
        /// limits; for example, NameMax 100 gives "Name can be up to 100 characters".
        /// </summary>
        static string Describe(ProfileProblem problem)
        {
            switch (problem)
            {
                case ProfileProblem.NameRequired:
                    return ProfileText.Get("profile.err.nameRequired", "Enter your full name");
                case ProfileProblem.NameTooLong:
                    return ProfileText.Get("profile.err.nameLong",
                        string.Format("Name can be up to {0} characters", ProfileValidator.NameMax));
                case ProfileProblem.MobileInvalid:
                    return ProfileText.Get("profile.err.mobile", "Enter a valid mobile number, e.g. 01XXXXXXXXX");
                case ProfileProblem.EmailInvalid:
                    return ProfileText.Get("profile.err.email", "Enter a valid email");
                case ProfileProblem.InstituteTooLong:
                    return ProfileText.Get("profile.err.instituteLong",
                        string.Format("Up to {0} characters", ProfileValidator.InstituteMax));
                case ProfileProblem.AddressTooLong:
                    return ProfileText.Get("profile.err.addressLong",
                        string.Format("Up to {0} characters", ProfileValidator.AddressMax));
                case ProfileProblem.ThanaRequired:
                    return ProfileText.Get("profile.err.thana", "Choose a thana to save your location");
                case ProfileProblem.CurrentPasswordRequired:
                    return ProfileText.Get("profile.err.currentPassword",
                        "Enter your current password to set a new one");
                case ProfileProblem.NewPasswordTooShort:
                    return ProfileText.Get("profile.err.newPasswordShort",
                        string.Format("At least {0} characters", ProfileValidator.PasswordMin));
                case ProfileProblem.NewPasswordSameAsCurrent:
                    return ProfileText.Get("profile.err.newPasswordSame", "Choose a different password");
                default:
                    return null;
            }
        }

        void ScrollIntoView(RectTransform target)
        {
            if (target == null) return;
            // Layout is forced first so the rects include the password group and error lines just
            // shown.
            Canvas.ForceUpdateCanvases();

            RectTransform content = scroll.content;
            // This is the target's top edge in content space. Negating it and subtracting
            // ScrollMargin gives the offset that puts the edge just below the top. For example, an
            // edge at -400 gives 376. With content 1200 tall and a viewport of 800, maxScroll is
            // 400, so 376 stands.
            float bottom = content.InverseTransformPoint(
                target.TransformPoint(new Vector3(0f, target.rect.yMax, 0f))).y;
            float maxScroll = Mathf.Max(0f, content.rect.height - scroll.viewport.rect.height);

            // Content anchors top-left, so 0 shows the first row and a larger value
            // moves the form up.
            content.anchoredPosition = new Vector2(content.anchoredPosition.x,
                Mathf.Clamp(-bottom - ScrollMargin, 0f, maxScroll));
        }

        // ---------- photo ----------

        const string PhotoPickPrompt = "Select a photo";

        void OnUploadClicked()
        {
            // Picking is blocked while a save is in flight.
            if (_busy) return;
            PhotoPicker.Pick(PhotoPickPrompt, picked =>
            {
                // The picker may answer after the panel was closed or destroyed; Unity's == null
                // covers a destroyed component. The picked texture is then destroyed here, since
                // this callback holds the only reference to it.
                if (this == null || !isActiveAndEnabled)
                {
                    if (picked != null) Destroy(picked);
                    return;
                }
                // A null pick ends without any change.
                if (picked != null) cropper.Open(picked, OnCropped);
            });
        }

        void OnCropped(Texture2D square)
        {
            // A null texture from the cropper ends without any change.
            if (square == null) return;

            // A null encode is reported as too large, and the square is destroyed because no
            // preview will use it.
            byte[] jpeg = AvatarStore.EncodeUpload(square);
            if (jpeg == null)
            {
                Destroy(square);
                ShowPhotoMessage(ProfileText.Get("profile.photo.tooBig", "That photo is too large. Try a different one."),
                    errorColor);
                return;
            }

            // The previous preview is freed before the new one goes in, so repeated crops don't
            // pile up sprites.
            DiscardPending();
            _pendingJpeg = jpeg;
            _pendingSprite = AvatarStore.BakeCircle(square);
            ShowPhotoMessage(ProfileText.Get("profile.photo.ready", "New photo ready. Save to keep it."),
                successColor);
            RenderAvatar();
            // OnEdited marks the form dirty through _pendingJpeg.
            OnEdited();
        }

        void DiscardPending()
        {
            // The panel owns the baked sprite and its texture, so both are destroyed here.
            _pendingJpeg = null;
            if (_pendingSprite == null) return;
            Destroy(_pendingSprite.texture);
            Destroy(_pendingSprite);
            _pendingSprite = null;
        }

        void ShowPhotoMessage(string text, Color color)
        {
            photoMessage.text = text;
            photoMessage.color = color;
        }

        void RenderAvatar()
        {
            // A pending preview outranks the store's current sprite; with neither, the fallback
            // shows. This also runs on AvatarStore.Changed, where the pending preview still wins.
            Sprite sprite = _pendingSprite != null ? _pendingSprite : AvatarStore.Current;
            avatarImage.sprite = sprite;
            avatarImage.enabled = sprite != null;
            avatarFallback.SetActive(sprite == null);
        }

        // ---------- shared presentation ----------

        void RenderTexts()
        {
            // The role is set only once a user is loaded. RenderStatus reruns so a language change
            // also updates the status line.
            if (_loaded != null)
                roleLabel.text = _loaded.IsTeacher
                    ? ProfileText.Get("profile.role.teacher", "Teacher")
                    : ProfileText.Get("profile.role.student", "Student");
            RenderStatus();
        }

        void SetStatus(Status status, string detail)
        {
            _status = status;
            _statusDetail = detail;
            RenderStatus();
        }

        void RenderStatus()
        {
            void Say(string text, Color color)
            {
                statusLabel.text = text;
                statusLabel.color = color;
            }

            // Failed falls to default and shows _statusDetail, which every Failed call to
            // SetStatus supplies.
            switch (_status)
            {
                case Status.Loading:
                    Say(ProfileText.Get("profile.status.loading", "Loading your profile…"), neutralColor);
                    break;
                case Status.Idle:
                    Say(ProfileText.Get("profile.status.none", "No changes yet"), neutralColor);
                    break;
                case Status.Dirty:
                    Say(ProfileText.Get("profile.status.dirty", "Unsaved changes"), neutralColor);
                    break;
                case Status.Saving:
                    Say(ProfileText.Get("profile.status.saving", "Saving…"), neutralColor);
                    break;
                case Status.Saved:
                    Say(ProfileText.Get("profile.status.saved", "Profile saved"), successColor);
                    break;
                default:
                    Say(_statusDetail, errorColor);
                    break;
            }
        }

        void SetBusy(bool busy)
        {
            _busy = busy;
            busyShield.SetActive(busy);
            // Save is worked out again from IsDirty, so ending a save with edits still pending
            // re-enables it.
            saveButton.interactable = !busy && IsDirty();
        }

        void SetPasswordGroup(bool open)
        {
            passwordGroup.SetActive(open);
            // The arrow turns -90 degrees on Z when open and back to 0 when closed.
            passwordArrow.localEulerAngles = new Vector3(0f, 0f, open ? -90f : 0f);
        }

        void ClearErrors()
        {
            // Clears every error line; it runs on each opening and in Fill.
            foreach (ProfileField field in new[] { nameField, mobileField, emailField, instituteField,
                addressField, currentPasswordField, newPasswordField }) field.SetError(null);
            divisionSelect.SetError(null);
            districtSelect.SetError(null);
            thanaSelect.SetError(null);
        }

        void ShowDelete()
        {
            deletePanel.SetActive(true);
            // Killing the running tween and resetting the scale to zero restarts the pop on each
            // tap. SetUpdate(true) runs it on unscaled time, so it plays even when Time.timeScale
            // is 0. OutBack overshoots before settling at 1.
            _deleteTween?.Kill();
            deleteBox.localScale = Vector3.zero;
            _deleteTween = deleteBox.DOScale(1f, DeletePopSeconds)
                .SetEase(Ease.OutBack)
                .SetUpdate(true);
        }

        void OnBackdrop()
        {
            // Backdrop taps are ignored while there are unsaved changes; the close button still
            // closes.
            if (IsDirty()) return;
            Close();
        }

        /// <summary>
        /// Deactivating runs OnDisable, which cancels in-flight work and frees the pending photo.
        /// </summary>
        void Close() => gameObject.SetActive(false);
    }
}
