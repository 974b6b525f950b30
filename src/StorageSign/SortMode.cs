using System;
using UnityEngine;
using UnityEngine.UI;

namespace StorageSign;

/// <summary>
/// Orders the item list by display name, item type or total count.
/// </summary>
public enum SortMode { Name, Type, Count }
