using UnityEngine;

/// <summary>
/// Spawns vfxPrefab once per state entry, vfxPrefabTime seconds after the state is entered.
/// </summary>
public class AnimationActionPlayVFX : StateMachineBehaviour
{
    public GameObject vfxPrefab;
    public float vfxPrefabTime;
    [HideInInspector]
    public Vector3 vfxPrefabPosition;
    private float curTime;

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Rearms the timer on every entry. A vfxPrefabTime of zero or less never spawns anything.
        curTime = vfxPrefabTime;
    }

    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (curTime > 0)
        {
            curTime -= Time.deltaTime;
            if (curTime < 1E-3f)
            {
                // Set below zero before spawning so the outer check blocks any further spawn in
                // this entry.
                curTime = -1;
                // vfxPrefabPosition is a world position with no rotation. It is hidden in the
                // Inspector, so it has to be assigned from code.
                Instantiate(vfxPrefab, vfxPrefabPosition, Quaternion.identity);
            }
        }
    }
    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}
