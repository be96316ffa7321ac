// Stand-in for the (customised) HorizontalScrollSnap of Unity UI Extensions (namespace
// UnityEngine.UI.Extensions): a horizontal pager over the pages handed to InitData. The scroll position
// is kept in pages (CurrentRatio, 1.5 = half way from page 1 to page 2), moves toward the chosen page
// each frame (a lerp at the given speed), moves the pages' parent by -position * PageSize, and tells
// the AddEvent listeners the page once a move settles on a page other than the last one told.
// Page indexes are clamped to the pages that are still alive.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public class HorizontalScrollSnap : MonoBehaviour
    {
        const float DefaultSpeed = 7.5f;
        const float SettleDistance = 0.001f;

        [SerializeField]
        float transitionSpeed = DefaultSpeed;

        readonly List<RectTransform> pages = new List<RectTransform>();
        readonly List<UnityAction<int>> pageListeners = new List<UnityAction<int>>();
        float position;
        int targetPage;
        int reportedPage;
        float moveSpeed = DefaultSpeed;
        bool moving;

        /// <summary>True once InitData has been given the pages.</summary>
        public bool IsInit { get; private set; }

        /// <summary>The number of pages (those handed to InitData that are not destroyed).</summary>
        public int ContentCount
        {
            get
            {
                pages.RemoveAll(p => p == null);
                return pages.Count;
            }
        }

        /// <summary>The page nearest the scroll position.</summary>

        /// <summary>The width of one page: this pager's own width, else the first page's.</summary>
        public float PageSize
        {
            get
            {
                var own = transform as RectTransform;
                if (own != null && own.sizeDelta.x > 0f) return own.sizeDelta.x;
                pages.RemoveAll(p => p == null);
                return pages.Count > 0 ? pages[0].sizeDelta.x : 0f;
            }
        }

        /// <summary>Adds a listener told the page index when a move settles on a new page.</summary>
        public void AddEvent(UnityAction<int> action)
        {
            if (action != null) pageListeners.Add(action);
        }

        /// <summary>Takes the pages (each one's RectTransform, in order) and lays them side by side, one PageSize apart.</summary>
        public void InitData<T>(List<T> items, bool toFirst) where T : Component
        {
            pages.Clear();
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item == null) continue;
                    var rect = item as RectTransform ?? item.transform as RectTransform;
                    if (rect != null) pages.Add(rect);
                }
            }
            IsInit = true;
            float size = PageSize;
            for (int i = 0; i < pages.Count; i++)
            {
                var p = pages[i].anchoredPosition;
                pages[i].anchoredPosition = new Vector2(i * size, p.y);
            }
            if (toFirst)
            {
                JumpTo(0);
            }
            else
            {
                int keep = Clamp(targetPage);
                if (moving) MoveTo(keep, moveSpeed); else JumpTo(keep);
            }
        }

        /// <summary>The scroll position in pages.</summary>
        public float CurrentRatio()
        {
            return position;
        }

        public void FirstScreen()
        {
            MoveTo(0, transitionSpeed);
        }

        public void FirstScreen(float speed)
        {
            MoveTo(0, speed);
        }

        public void ToScreen(int index)
        {
            MoveTo(index, transitionSpeed);
        }

        public void NextScreen()
        {
            MoveTo(targetPage + 1, transitionSpeed);
        }

        public void NextScreen(float speed)
        {
            MoveTo(targetPage + 1, speed);
        }

        public void PreviousScreen()
        {
            MoveTo(targetPage - 1, transitionSpeed);
        }

        void MoveTo(int index, float speed)
        {
            targetPage = Clamp(index);
            moveSpeed = speed > 0f ? speed : DefaultSpeed;
            moving = Mathf.Abs(position - targetPage) > SettleDistance || targetPage != reportedPage;
        }

        /// <summary>Sets the position at once (no move, no page event; the page counts as told).</summary>
        void JumpTo(int index)
        {
            targetPage = Clamp(index);
            position = targetPage;
            reportedPage = targetPage;
            moving = false;
            PlaceContent();
        }

        void Update()
        {
            if (!moving) return;
            position = Mathf.Lerp(position, targetPage, moveSpeed * Time.unscaledDeltaTime);
            if (Mathf.Abs(position - targetPage) <= SettleDistance)
            {
                position = targetPage;
                moving = false;
            }
            PlaceContent();
            if (!moving && targetPage != reportedPage)
            {
                reportedPage = targetPage;
                foreach (var listener in new List<UnityAction<int>>(pageListeners)) listener(reportedPage);
            }
        }

        void PlaceContent()
        {
            pages.RemoveAll(p => p == null);
            if (pages.Count == 0) return;
            var content = pages[0].parent as RectTransform;
            if (content == null) return;
            var p = content.anchoredPosition;
            content.anchoredPosition = new Vector2(-position * PageSize, p.y);
        }

        int Clamp(int index)
        {
            int count = ContentCount;
            if (count == 0) return 0;
            return index < 0 ? 0 : (index >= count ? count - 1 : index);
        }
    }
}
