/*
 * Names nine brush kinds. Pen is value 0, so an unset BrushType defaults to Pen.
 */
using UnityEngine;

public enum BrushType
{
  Pen,
  Eraser,
  Spray,
  Fill,
  Box,
  Circle,
  Line,
  Bomb,
  Voiting
};
