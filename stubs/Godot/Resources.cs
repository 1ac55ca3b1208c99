// Stand-in for Godot's resources and ResourceLoader: res:// is the repo root, a Texture2D is read from its PNG file,
// a PackedScene is one of the game's scenes that the start builds. Threaded loading is done at once.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;

namespace Godot;

public class Resource : GodotObject { }

public class Texture2D(byte[] png) : Resource
{
	public int GetWidth() => BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16));

	public int GetHeight() => BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20));
}

public class PackedScene(Func<Node> build) : Resource
{
	public Node Instantiate() => build();
}

public static class ResourceLoader
{
	public enum CacheMode { Ignore, Reuse, Replace, IgnoreDeep, ReplaceDeep }

	public enum ThreadLoadStatus { InvalidResource, InProgress, Failed, Loaded }

	// the scenes by path, filled by the start
	public static readonly Dictionary<string, Func<Node>> Scenes = new();
	private static readonly Dictionary<string, Resource> Requested = new();
	private static readonly string ProjectRoot = FindProjectRoot();

	public static T Load<T>(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class
	{
		string file = Path.Combine(ProjectRoot, path.Replace("res://", ""));
		Resource resource = Scenes.TryGetValue(path, out var build) ? new PackedScene(build)
			: path.EndsWith(".png") && File.Exists(file) ? new Texture2D(File.ReadAllBytes(file))
			: null;
		if (resource == null) GD.PushError("Failed loading resource: " + path);
		return resource as T;
	}

	public static void LoadThreadedRequest(string path) => Requested[path] = Load<Resource>(path);

	public static ThreadLoadStatus LoadThreadedGetStatus(string path, Collections.Array progress = null)
	{
		if (!Requested.TryGetValue(path, out var resource)) return ThreadLoadStatus.InvalidResource;
		if (resource == null) return ThreadLoadStatus.Failed;
		progress?.Add(1.0);
		return ThreadLoadStatus.Loaded;
	}

	public static Resource LoadThreadedGet(string path)
	{
		Requested.Remove(path, out var resource);
		return resource;
	}

	private static string FindProjectRoot()
	{
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "SwearWord.csproj"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
		return dir;
	}
}
