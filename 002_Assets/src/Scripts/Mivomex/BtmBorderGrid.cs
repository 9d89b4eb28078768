using UnityEngine;
using Mivomex.Serialization;

public class BtmBorderGrid {
}
