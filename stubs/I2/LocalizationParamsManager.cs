// Stand-in for I2 Localization (I2.Loc): parameter managers. Their values replace {[NAME]} in the translations of the
// Localize on their GameObject, and everywhere (LocalizedString too) when _IsGlobalManager is set.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);
        void SetParameterValue(string Param, string Value, bool localize = true);
    }

    public class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager
    {
        [Serializable]
        public struct ParamValue { public string Name, Value; }

        public List<ParamValue> _Params = new List<ParamValue>();
        public bool _IsGlobalManager;

        void OnEnable() { if (_IsGlobalManager && !LocalizationManager.GlobalParams.Contains(this)) LocalizationManager.GlobalParams.Add(this); }
        void OnDisable() => LocalizationManager.GlobalParams.Remove(this);

        public string GetParameterValue(string Param)
        {
            foreach (var p in _Params) if (p.Name == Param) return p.Value;
            return null;
        }

        public void SetParameterValue(string Param, string Value, bool localize = true)
        {
            int i = _Params.FindIndex(p => p.Name == Param);
            var v = new ParamValue { Name = Param, Value = Value };
            if (i < 0) _Params.Add(v); else _Params[i] = v;
            if (localize) LocalizationManager.LocalizeAll();
        }
    }
}
