/*
 * Serializable shapes for a tile map. A TiledMap holds its size, tile size and a list of Layer;
 * each Layer holds a flat int list and/or a list of TiledObject; and each object carries an
 * ObjectProperty bag of per-object settings.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace SYNONEX
{
[Serializable]
public class TiledMap
{
  public int height;
  public int width;
  public int tilewidth;
  public int tileheight;
  public int version;
  public Orientation orientation;
  public int nextobjectid;
  public List<Layer> layers;
}


[Serializable]
public class Layer
{
  public string name;
  public int width;
  public int height;
  public int layerdepth;
  public bool visible;
  public float opacity;
  public LayerType type;
  public List<int> data;
  public List<TiledObject> objects;
}


[Serializable]
public class TiledObject
{
  public int gid;
  public int id;
  public int height;
  public int width;
  public bool visible;
  public int x;
  public int y;
  public ObjectProperty properties;

  /// <summary>
  /// Uses integer division, so for x = 24 and y = 36, indexX is 2 and indexY is 3 - 1 = 2, giving 2
  /// * 10 + 2 = 22. Any y below 12 makes indexY -1, which gives a negative result.
  /// </summary>
  public int index {
    get {
      int indexX = x / 12;
      int indexY = (y / 12) - 1;
      return indexY * 10 + indexX;
    }
  }
}

[Serializable]
public class ObjectProperty
{
  public string objectId;
  public string objectType;
  public EllaLor.Direction direction;
  public string color;
  public string contents;
  public int quantity;
  public string itemOption;
  public string title;
  public string message;
  public bool isObstacle;
  public bool isDestroyed;
  public bool isOn;
  public bool isLocked;
  public string camp;
  public bool isDead;
  public bool isRevived;
  public int life;
  public int level;
  public float delay;
  public int exp;
}
}
