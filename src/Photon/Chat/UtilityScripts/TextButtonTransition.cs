/*
 * Recolours a UI Text on pointer hover and restores it on exit, acting like a button transition
 * for plain text. It has no effect while the linked Selectable is not interactable. The normal
 * colour is reapplied whenever the component is enabled or disabled, so a hover colour is never
 * left behind.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Photon.Chat.UtilityScripts
{
    [RequireComponent(typeof(Text))]
    public class TextButtonTransition : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private Text _text;

        public Color NormalColor = Color.white;

        public Color HoverColor = Color.black;

        public Selectable Selectable;

        /// <summary>
        /// Awake runs before OnEnable, so _text is set before the first recolour.
        /// </summary>
        public void Awake()
        {
            this._text = this.GetComponent<Text>();
        }

        public void OnEnable()
        {
            this._text.color = this.NormalColor;
        }

        public void OnDisable()
        {
            this._text.color = this.NormalColor;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // A null Selectable means the text always reacts; a non-interactable one keeps its
            // current colour.
            if (this.Selectable == null || this.Selectable.IsInteractable())
            {
                this._text.color = this.HoverColor;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (this.Selectable == null || this.Selectable.IsInteractable())
            {
                this._text.color = this.NormalColor;
            }
        }
    }
}
