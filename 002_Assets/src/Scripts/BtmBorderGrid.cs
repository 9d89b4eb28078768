/*
 * Declares an empty class with no fields, members or behavior.
 */
using UnityEngine;


public class BtmBorderGrid {
}
