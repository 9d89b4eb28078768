/*
 * Declares CommunityLevel as a WorkshopFile that adds no members.
 */
using Boomlagoon.Json;
using ManagedSteam.BTM;
using UnityEngine;

public class CommunityLevel : WorkshopFile {
}
