/*
 * Names two game kinds. PAINTER is 0 and so is the default value, and CROC is 1.
 */
using UnityEngine;

public enum typeGame
{
  PAINTER,
  CROC
};
