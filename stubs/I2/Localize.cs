// Stand-in for I2 Localization (I2.Loc): the Localize component, which writes its term's translation (with parameters)
// into the TMP_Text of its GameObject when enabled, when its term is set and when the language or parameters change.
using UnityEngine;
using UnityEngine.Events;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public string mTerm;
        /// <summary>Raised after each localisation (the inspector wires listeners such as ClearOnLocalizeEmpty.OnLocalize).</summary>
        public UnityEvent LocalizeEvent = new UnityEvent();

        public string Term { get => mTerm; set => SetTerm(value); }

        public void SetTerm(string primary)
        {
            mTerm = primary;
            OnLocalize(true);
        }

        void OnEnable() => OnLocalize();

        public void OnLocalize(bool Force = false)
        {
            if (!Force && !isActiveAndEnabled) return;
            if (LocalizationManager.TryGetTranslation(mTerm, out var text))
            {
                var target = GetComponent<TMPro.TMP_Text>();
                if (target != null) target.text = LocalizationManager.ApplyParams(text, GetComponent<LocalizationParamsManager>());
            }
            LocalizeEvent?.Invoke();
        }
    }
}
