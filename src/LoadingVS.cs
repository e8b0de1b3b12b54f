/*
 * Inherits all of its loading-screen behaviour unchanged from Loading.
 */
using UnityEngine;

public class LoadingVS : Loading
{
}
