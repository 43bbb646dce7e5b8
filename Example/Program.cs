// Stands in for the host's part, Rhino's and WebView2's, and no more: it creates the plug-in as
// Rhino does, and a headless document in millimetres holding two selected meshes; it answers a
// browser on http://127.0.0.1:<port>/ from WebViewHandler.HandleUrlAsync, as WebView2Helper.Init
// does inside WebView2.
// Usage: dotnet run --project Example -- <port> [ticket]
using System;
using System.Net;

using Rhino;
using Rhino.Geometry;

using Torsaria.Rhino;
using Torsaria.Shared;

var port = int.Parse(args[0]);
var plugin = new TorsariaPlugin();

var doc = RhinoDoc.CreateHeadless(null);
doc.ModelUnitSystem = UnitSystem.Millimeters;
var plate = new Mesh();
plate.Vertices.Add(0, 0, 0);
plate.Vertices.Add(100, 0, 0);
plate.Vertices.Add(100, 100, 0);
plate.Vertices.Add(0, 100, 0);
plate.Faces.AddFace(0, 1, 2, 3);
var pyramid = new Mesh();
pyramid.Vertices.Add(20, 20, 0);
pyramid.Vertices.Add(80, 20, 0);
pyramid.Vertices.Add(50, 80, 0);
pyramid.Vertices.Add(50, 40, 60);
pyramid.Faces.AddFace(0, 2, 1);
pyramid.Faces.AddFace(0, 1, 3);
pyramid.Faces.AddFace(1, 2, 3);
pyramid.Faces.AddFace(2, 0, 3);
doc.Objects.Select(doc.Objects.AddMesh(plate));
doc.Objects.Select(doc.Objects.AddMesh(pyramid));

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
plugin.InitWebView(doc, uri => Console.WriteLine($"Open http://127.0.0.1:{port}{uri.PathAndQuery}{uri.Fragment}"));
WebViewHandler.Navigate(args.Length > 1 ? args[1] : null);

while (true)
{
    var context = await listener.GetContextAsync();
    var request = context.Request;
    var (stream, mime, status, phrase) = await WebViewHandler.Instance.HandleUrlAsync(request.Url, request.HasEntityBody ? request.InputStream : null);
    var response = context.Response;
    response.StatusCode = status;
    response.StatusDescription = phrase;
    response.ContentType = mime;
    response.Headers["Cache-Control"] = "no-cache";
    await stream.CopyToAsync(response.OutputStream);
    response.Close();
}
