/*
 * Adds nothing beyond the base countdown and removal behaviour.
 */
using UnityEngine;

public class TamingAttemptTokenEffect : AbstractTokenEffect
{
}
