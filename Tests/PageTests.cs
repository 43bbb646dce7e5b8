/*
 * Drives the page's requests through the single WebViewHandler as the web view would, and checks
 * the answers: the page and a 404, JSON, GLB and empty replies, failure messages, navigation with
 * a ticket, meshing, settings, items and the GLB export. xUnit builds a fresh instance for each
 * test, so each test gets its own headless millimetre document and plug-in, whose InitWebView sets
 * the handler that the static helpers reach through WebViewHandler.Instance. Request reads the
 * whole answer into bytes, Text and Json decode it, and Glb unpacks the exported file's JSON
 * chunk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.Geometry;
using Torsaria.Rhino;
using Torsaria.Shared;
using Xunit;

// The plug-in and the web view handler are single instances, as inside Rhino.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The page's requests, through WebViewHandler with the plug-in's actions joined as the panel joins them.
/// </summary>
public class PageTests
{
    readonly RhinoDoc _doc = RhinoDoc.CreateHeadless(null);
    readonly TorsariaPlugin _plugin = new();
    /// <summary>
    /// Collects each address that the handler asks the web view to open, in order.
    /// </summary>
    readonly List<Uri> _navigations = new();

    public PageTests()
    {
        _doc.ModelUnitSystem = UnitSystem.Millimeters;
        // Replaces the previous test's handler, so the actions reach this test's document and
        // plug-in settings.
        _plugin.InitWebView(_doc, _navigations.Add);
    }

    static async Task<(Response Response, byte[] Body)> Request(string path, string body = null)
    {
        // No body becomes a null stream, as the example passes null when a request has no entity
        // body.
        var stream = body == null ? null : new MemoryStream(Encoding.UTF8.GetBytes(body));
        var response = await WebViewHandler.Instance.HandleUrlAsync(new Uri(WebViewHandler.Url + path), stream);
        using var bytes = new MemoryStream();
        response.Stream.CopyTo(bytes);
        return (response, bytes.ToArray());
    }

    static async Task<string> Text(string path, string body = null) => Encoding.UTF8.GetString((await Request(path, body)).Body);

    static async Task<JToken> Json(string path, string body = null) => JToken.Parse(await Text(path, body));

    [Fact]
    public async Task ServesThePageAndNotFoundForAMissingFile()
    {
        foreach (var path in new[] { "/", "/settings" })
        {
            var (response, body) = await Request(path);
            Assert.Equal((200, "text/html"), (response.Status, response.Mime));
            Assert.StartsWith("<!DOCTYPE html>", Encoding.UTF8.GetString(body));
        }
        var (missing, text) = await Request("/missing.png");
        Assert.Equal((404, "Not Found"), (missing.Status, Encoding.UTF8.GetString(text)));
    }

    [Fact]
    public async Task AnswersActionsAsJsonBytesOrEmpty()
    {
        var (json, props) = await Request("/action/getDocumentProps");
        Assert.Equal("application/json", json.Mime);
        Assert.Contains("\"hasOptimalMeshing\":false", Encoding.UTF8.GetString(props));

        var (glb, _) = await Request("/action/getSelectedGeometry");
        Assert.Equal((200, "application/octet-stream"), (glb.Status, glb.Mime));

        // The log action writes to standard output, so Console.Out is swapped for a writer and put
        // back in finally, even when an assertion fails.
        var console = Console.Out;
        var written = new StringWriter();
        Console.SetOut(written);
        try
        {
            var (log, body) = await Request("/action/log", "\"hello\"");
            // An action with no result answers 200 with an empty MIME type and no bytes.
            Assert.Equal((200, ""), (log.Status, log.Mime));
            Assert.Empty(body);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Equal("hello", written.ToString().Trim());
    }

    [Fact]
    public async Task AnswersFailuresWithTheirCause()
    {
        // Settings that are no JSON fail inside the action; the cause's message is the answer.
        await Request("/action/setItem", "{\"key\":\"settings\",\"value\":\"oops\"}");
        var (failure, body) = await Request("/action/getSettings");
        Assert.Equal((500, "text/plain"), (failure.Status, failure.Mime));
        Assert.StartsWith("Unexpected character", Encoding.UTF8.GetString(body));

        // An empty action name, and a getItem sent without its key, fail with messages that the
        // page can show.
        Assert.StartsWith("Action name is empty", await Text("/action/"));
        Assert.Equal("No parameter passed from UI", await Text("/action/getItem"));
    }

    [Fact]
    public void NavigatesOnceWithATicketGivenBeforeInit()
    {
        // With the handler cleared, the ticket arrives while no handler is set. The list also
        // served the constructor's handler, so its exact two entries show that neither InitWebView
        // call navigated on its own.
        WebViewHandler.Init(null);
        WebViewHandler.Navigate("abc");
        _plugin.InitWebView(_doc, _navigations.Add);
        WebViewHandler.Navigate();
        WebViewHandler.Navigate();
        // The held ticket goes only into the first navigation, as a fragment query; the next
        // navigation carries none.
        Assert.Equal(new[] { "http://torsaria/#?ticket=abc", "http://torsaria/" }, _navigations.ConvertAll(u => u.AbsoluteUri));
    }

    [Fact]
    public async Task SetsOptimalMeshingInModelUnits()
    {
        var props = await Json("/action/getDocumentProps");
        Assert.Equal(("unnamed.3dm", "Millimeters", false), ((string)props["name"], (string)props["units"], (bool)props["hasOptimalMeshing"]));

        await Request("/action/setOptimalMeshing");
        Assert.True((bool)(await Json("/action/getDocumentProps"))["hasOptimalMeshing"]);
        var meshing = _doc.GetCurrentMeshingParameters();
        // The document is in millimetres, so the expected 10 is in those units.
        Assert.Equal((10, 10), (meshing.MinimumEdgeLength, meshing.Tolerance));
    }

    [Fact]
    public async Task KeepsSettingsUntilSaved()
    {
        // With nothing saved, the defaults answer: minLength 0.01, box dense mode and combine on.
        Assert.Equal("{\"minLength\":0.01,\"denseMode\":\"box\",\"combine\":true}", await Text("/action/getSettings"));
        var saved = "{\"minLength\":0.02,\"denseMode\":\"none\",\"combine\":false}";
        await Request("/action/saveSettings", saved);
        Assert.Equal(saved, await Text("/action/getSettings"));
        // Saving also writes the plug-in's persistent settings under the key settings.
        Assert.True(_plugin.Settings.TryGetString("settings", out _));
    }

    [Fact]
    public async Task StoresPageItems()
    {
        await Request("/action/setItem", "{\"key\":\"ticket\",\"value\":\"abc\"}");
        Assert.Equal("\"abc\"", await Text("/action/getItem", "\"ticket\""));
        await Request("/action/removeItem", "\"ticket\"");
        Assert.Equal("null", await Text("/action/getItem", "\"ticket\""));
    }

    [Fact]
    public async Task ExportsTheSelectionAsGlbInMetresAndYUp()
    {
        var quad = new Mesh();
        quad.Vertices.Add(0, 0, 0);
        quad.Vertices.Add(1000, 0, 0);
        quad.Vertices.Add(1000, 2000, 0);
        quad.Vertices.Add(0, 2000, 0);
        quad.Faces.AddFace(0, 1, 2, 3);
        var triangle = new Mesh();
        triangle.Vertices.Add(0, 0, 0);
        triangle.Vertices.Add(0, 0, 3000);
        triangle.Vertices.Add(500, 0, 0);
        triangle.Faces.AddFace(0, 1, 2);
        var unselected = new Mesh();
        unselected.Vertices.Add(9000, 9000, 9000);
        unselected.Faces.AddFace(0, 0, 0);
        // Added but never selected, so its far vertex must reach neither the export nor the
        // bounds.
        _doc.Objects.AddMesh(unselected);
        // SetCameraLocations takes the target first: the target is (1000, 2000, 3000) mm and the
        // camera is at (0, -5000, 1000) mm.
        _doc.Views.ActiveView.ActiveViewport.SetCameraLocations(new Point3d(1000, 2000, 3000), new Point3d(0, -5000, 1000));

        // With nothing selected, the GLB has no meshes and only the camera's node.
        var empty = await Glb();
        Assert.Null(empty["meshes"]);
        Assert.Single(empty["nodes"]);

        _doc.Objects.Select(_doc.Objects.AddMesh(quad));
        _doc.Objects.Select(_doc.Objects.AddMesh(triangle));
        var combined = await Glb();
        // Combine is on by default, so both selected meshes share one glTF mesh; the second node
        // is the camera's.
        Assert.Equal((1, 2), (combined["meshes"].Count(), combined["nodes"].Count()));
        var position = combined["accessors"][(int)combined["meshes"][0]["primitives"][0]["attributes"]["POSITION"]];
        // The quad's 4 vertices plus the triangle's 3 give 7. Turning (x, y, z) mm into (x, z, -y)
        // m maps (1000, 2000, 0) to (1, 0, -2) and (0, 0, 3000) to (0, 3, 0), so the maximum is
        // (1, 3, 0).
        Assert.Equal(7, (int)position["count"]);
        Assert.Equal(new[] { 1f, 3f, 0f }, position["max"].ToObject<float[]>());
        // The quad splits into two triangles, giving 6 indices, plus the triangle's 3.
        Assert.Equal(9, (int)combined["accessors"][(int)combined["meshes"][0]["primitives"][0]["indices"]]["count"]);
        // The camera node's extras carry the target (1000, 2000, 3000) mm as (1, 3, -2).
        Assert.Equal(new[] { 1.0, 3.0, -2.0 }, combined["nodes"][1]["extras"]["target"].ToObject<double[]>());

        await Request("/action/saveSettings", "{\"minLength\":0.01,\"denseMode\":\"box\",\"combine\":false}");
        var separate = await Glb();
        // With combine off, each object gets its own mesh and node: two meshes, and three nodes
        // with the camera's.
        Assert.Equal((2, 3), (separate["meshes"].Count(), separate["nodes"].Count()));
    }

    /// <summary>
    /// The JSON chunk of the exported GLB, after its header is checked.
    /// </summary>
    static async Task<JObject> Glb()
    {
        var (_, glb) = await Request("/action/getSelectedGeometry");
        // The header holds the magic at byte 0, version 2 at byte 4 and the total length at byte
        // 8. The JSON chunk's length at 12 and its type at 16 come before the JSON itself at 20.
        Assert.Equal("glTF", Encoding.ASCII.GetString(glb, 0, 4));
        Assert.Equal((2, glb.Length), (BitConverter.ToInt32(glb, 4), BitConverter.ToInt32(glb, 8)));
        Assert.Equal("JSON", Encoding.ASCII.GetString(glb, 16, 4));
        return JObject.Parse(Encoding.UTF8.GetString(glb, 20, BitConverter.ToInt32(glb, 12)));
    }
}
