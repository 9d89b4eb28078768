/*
 * Adds nothing to MenuTab; the options pages use its plain paging.
 */
using UnityEngine;

public class MenuTabOptions : MenuTab {

}
