// Stands in for UnityEngine.EventSystems.UIBehaviour: the MonoBehaviour base of every UI component.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Unity's UIBehaviour also has IsDestroyed and layout callbacks; this stub has neither.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        /// <summary>True while the component is enabled and its object active in the hierarchy.</summary>
        public virtual bool IsActive() { return isActiveAndEnabled; }

    }
}
