// Stand-in for Godot's collections, as the scripts use them.
using System.Collections.Generic;

namespace Godot.Collections;

public class Array : List<Variant> { }

public class Array<T> : List<T> { }
