/*
 * Unity component whose two methods take string keys and an optional duration and perform no work.
 */
using UnityEngine;

public class EnvironmentManager : MonoBehaviour
{
    public void SwitchTo(string e, float duration = 0f)
    {
    }
    public void SwitchFromTo(string e0, string e1, float duration = 0f)
    {

    }
}
