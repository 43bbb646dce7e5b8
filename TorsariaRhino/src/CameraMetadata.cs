/*
 * Extras for glTF that add a JSON "target" array of coordinates.
 */
using glTFLoader;
using glTFLoader.Schema;
using Newtonsoft.Json;

namespace Torsaria.Rhino
{
	public class CameraMetadata : Extras
	{
		[JsonProperty("target")]
		public double[] Target { get; set; }
	}
	
}
