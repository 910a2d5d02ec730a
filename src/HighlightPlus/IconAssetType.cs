/*
 * Chooses the icon source kind, Mesh (0) or Prefab (1), with explicit values.
 */
namespace HighlightPlus {
public enum IconAssetType { Mesh = 0, Prefab = 1 }
}
