/*
 * Opens the chapter's quick-MCQ page in the browser when the question button is clicked, attaching
 * the saved auth token.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace UI
{
    public class QuestionBook : MonoBehaviour
    {
        [SerializeField] private Button questionButton;
        private string _authToken;

        private int _subjectId;
        private int _chapterId;
        
        private const string BaseURL = "https://learning.example/my-courses/";
        public string fullUrl;

        private void Start()
        {
            if (questionButton == null) return;

            questionButton.onClick.RemoveAllListeners();
            // The token and IDs are read once at Start, so values saved later aren't seen until
            // the scene reloads.
            _authToken = UserPreferences.GetAuthToken();
            questionButton.onClick.AddListener(SetUrl);

            _subjectId = UserPreferences.GetBookId();
            _chapterId = UserPreferences.GetChapterId();
        }

        private void SetUrl()
        {
            var pathUrl = $"{BaseURL}{_subjectId}/exams/quick-mcq?chapterId={_chapterId}";
            // The interpolated path always contains text, so only a null token leads to the
            // warning.
            if (!string.IsNullOrEmpty(pathUrl) && _authToken != null)
            {
                fullUrl = WebsiteLink.WithToken(pathUrl, _authToken);
                Application.OpenURL(fullUrl);
            }
            else
            {
                Debug.LogWarning("URL is empty or null.");
            }
        }
    }
}
