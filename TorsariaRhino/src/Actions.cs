/*
 * Links one Rhino document to the plugin's persistent settings store. Settings are kept as JSON
 * under the key "settings". GetSettings falls back to 0.01, "box", true when none are stored.
 * MinLength is read as meters and converted to model units, both when SetOptimalMeshing applies
 * custom meshing and when GetDocumentProps checks whether the current meshing still matches.
 * GetItem, SetItem and RemoveItem give direct string access to that same store, so a caller
 * writing "settings" there overwrites the saved settings.
 */
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

using Newtonsoft.Json;
using glTFLoader;

namespace Torsaria.Rhino
{
    class Actions
    {
        readonly RhinoDoc _doc;

        public Actions(RhinoDoc doc)
        {
            _doc = doc;
        }

        /// <summary>
        /// Set the customMeshingParameters with the minLength setting.
        /// </summary>
        public void SetOptimalMeshing()
        {
            var settings = GetSettings();
            // MinLength is divided by meters per model unit, so the default 0.01 m becomes 10
            // units in a millimeter model.
            var minLength = ToUnits(settings.MinLength);
            _doc.MeshingParameterStyle = MeshingParameterStyle.Custom;
            // Density 0, with the converted length as both the minimum edge length and the
            // tolerance.
            var meshingParams = new MeshingParameters(0, minLength)
            {
                Tolerance = minLength,
                GridAspectRatio = 0
            };
            _doc.SetCustomMeshingParameters(meshingParams);
            // The redraw makes views pick up the new meshing.
            _doc.Views.Redraw();
        }

        public DocumentProps GetDocumentProps()
        {
            var settings = GetSettings();
            var minLength = ToUnits(settings.MinLength);
            var currentLength = _doc.GetCurrentMeshingParameters().MinimumEdgeLength;
            // Exact float equality, so this is true only when the edge length equals this same
            // conversion, as SetOptimalMeshing leaves it under the same units and settings.
            return new DocumentProps(_doc.Name ?? "unnamed.3dm", _doc.ModelUnitSystem.ToString(), currentLength == minLength);
        }

        public byte[] GetSelectedGeometry()
        {
            var settings = GetSettings();
            var converter = new GltfConverter(_doc, settings);
            return converter.GetGltf();
        }

        public SettingsProps GetSettings()
        {
            if (TorsariaPlugin.Instance.Settings.TryGetString("settings", out var settings))
            {
                // Whatever was last stored by SaveSettings.
                return JsonConvert.DeserializeObject<SettingsProps>(settings);
            }

            return new SettingsProps(0.01, "box", true);
        }

        public void SaveSettings(SettingsProps props)
        {
            var json = JsonConvert.SerializeObject(props);
            TorsariaPlugin.Instance.Settings.SetString("settings", json);
        }

        double ToUnits(double number)
        {
            return number / RhinoMath.MetersPerUnit(_doc.ModelUnitSystem);
        }

        public void Log(string text)
        {
            RhinoApp.WriteLine(text);
        }

        public string GetItem(string key)
        {
            // A missing key also returns null, through the default argument.
            if (key == null) return null;
            return TorsariaPlugin.Instance.Settings.GetString(key, null);
        }

        public void SetItem(KeyValuePair<string, string> props)
        {
            // Entries with a null key are dropped without writing.
            if (props.Key == null) return;
            TorsariaPlugin.Instance.Settings.SetString(props.Key, props.Value);
        }

        public void RemoveItem(string key)
        {
            TorsariaPlugin.Instance.Settings.DeleteItem(key);
        }
    }
}
