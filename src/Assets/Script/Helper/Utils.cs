using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DStore
{
    /// <summary>
    /// Small helpers for the UI, the store and numbers (RallaLin.Utils is the same class).
    /// </summary>
    public class Utils
    {
        private const float EARTH_RADIUS_KM = 6378.1523f;

        private static readonly string[] NUMBER_UNITS = { "", "K", "M", "B", "T" };

        #region Transform

        /// <summary>Destroys every child of the transform (at the end of the frame, as Destroy does).</summary>
        public static void DestoryAllChildren(Transform parent)
        {
            foreach (Transform child in parent)
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        /// <summary>The rect of a UI element in world space: its size scaled by lossyScale, centred on its position.</summary>
        public static Rect RectTransformToScreenSpace(RectTransform rectTransform)
        {
            Vector2 size = Vector2.Scale(rectTransform.rect.size, rectTransform.lossyScale);
            return new Rect((Vector2)rectTransform.position - size * 0.5f, size);
        }

        /// <summary>The largest reach on each axis among the vectors (their largest absolute x, y and z).</summary>
        public static Vector3 MaxRange(params Vector3[] vectors)
        {
            Vector3 range = Vector3.zero;
            foreach (Vector3 v in vectors)
            {
                range.x = Mathf.Max(range.x, Mathf.Abs(v.x));
                range.y = Mathf.Max(range.y, Mathf.Abs(v.y));
                range.z = Mathf.Max(range.z, Mathf.Abs(v.z));
            }
            return range;
        }

        #endregion

        #region Pointer

        /// <summary>Is the first touch (or the mouse, when nothing touches) over a UI object.</summary>
        public static bool IsPointerOverGameObject()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return false;
            }
            if (Input.touchCount > 0)
            {
                return eventSystem.IsPointerOverGameObject(Input.GetTouch(0).fingerId);
            }
            return eventSystem.IsPointerOverGameObject();
        }

        /// <summary>Does a UI raycast at the first touch (or the mouse) hit anything.</summary>
        public static bool IsPointerOverUI()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return false;
            }
            PointerEventData eventData = new PointerEventData(eventSystem);
            eventData.position = Input.touchCount > 0 ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            eventSystem.RaycastAll(eventData, results);
            return results.Count > 0;
        }

        #endregion

        #region Store

        /// <summary>The position snapped to the store grid (store_unit_width) on x and z; y is kept.</summary>
        public static Vector3 GetGridPosition(Vector3 position)
        {
            float unit = ConfigManager.GetData("store_unit_width").AsFloat;
            return new Vector3(Mathf.Round(position.x / unit) * unit, position.y, Mathf.Round(position.z / unit) * unit);
        }

        /// <summary>
        /// Does the side facing the direction deg turn toward a camera turned to angleY:
        /// the two angles are less than 90 degrees apart.
        /// </summary>
        public static bool CheckVisible(float angleY, int deg)
        {
            float delta = (angleY - deg) % 360f;
            if (delta < 0f)
            {
                delta += 360f;
            }
            if (delta > 180f)
            {
                delta = 360f - delta;
            }
            return delta < 90f;
        }

        #endregion

        #region Text

        /// <summary>
        /// The number in at most digits characters: when it is longer, it is cut to thousands with K, M, B, T
        /// ("12345" in 4 is "12K").
        /// </summary>
        public static string ToShortNumber(long number, int digits = 6)
        {
            string sign = number < 0 ? "-" : "";
            long value = number < 0 ? -number : number;
            int unit = 0;
            while (unit < NUMBER_UNITS.Length - 1 && sign.Length + value.ToString().Length + NUMBER_UNITS[unit].Length > digits)
            {
                value /= 1000;
                unit++;
            }
            return sign + value + NUMBER_UNITS[unit];
        }

        /// <summary>A distance given in radians of the earth as "850 m" or "12.3 km".</summary>
        public static string GetDistanceString(float radian)
        {
            float km = radian * EARTH_RADIUS_KM;
            if (km < 1f)
            {
                return Mathf.RoundToInt(km * 1000f) + " m";
            }
            return km.ToString("0.0", CultureInfo.InvariantCulture) + " km";
        }

        /// <summary>
        /// The text of a language key filled with its parameters. By its paraType a parameter is shown as
        /// "name": the name of that id, "text": the text of that key, anything else: as it is.
        /// </summary>
        public static string CombineStringWithPara(string languageConst, List<string> para, List<string> paraType)
        {
            string[] args = new string[para.Count];
            for (int i = 0; i < para.Count; i++)
            {
                string type = i < paraType.Count ? paraType[i] : string.Empty;
                switch (type)
                {
                    case "name":
                        args[i] = LanguageManager.GetName(para[i]);
                        break;
                    case "text":
                        args[i] = LanguageManager.GetText(para[i]);
                        break;
                    default:
                        args[i] = para[i];
                        break;
                }
            }
            return LanguageManager.GetText(languageConst, args);
        }

        #endregion

        #region Data

        /// <summary>Swaps two items of a list.</summary>
        public static void Swap<T>(List<T> list, int indexA, int indexB)
        {
            T item = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = item;
        }

        /// <summary>
        /// A war rank match key "season_section_stage" read back: the last two parts are section and stage,
        /// the rest is the season.
        /// </summary>
        public static GameData.WarRankKeyData GetWarRankDataByKey(string key)
        {
            string[] parts = key.Split('_');
            GameData.WarRankKeyData data = new GameData.WarRankKeyData();
            data.season = string.Join("_", parts, 0, parts.Length - 2);
            data.section = int.Parse(parts[parts.Length - 2]);
            data.stage = int.Parse(parts[parts.Length - 1]);
            return data;
        }

        #endregion
    }
}
