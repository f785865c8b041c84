using UnityEngine;

public class PostBoxOpenState : StateMachineBehaviour
{
    [HideInInspector]
    public GameObject listener;
    [HideInInspector]
    public GameObject go2Disable;

    private float curTime;
    public float disableTime = 0.5f;

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        curTime = disableTime;
        // SendMessage reaches every component on listener that has a method named OnPostBoxOpened.
        // It is sent once per entry.
        if (listener!=null)
        {
            listener.SendMessage("OnPostBoxOpened");
        }
    }

    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
     override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // disableTime of zero or less never disables go2Disable.
        if (curTime > 0)
        {
            curTime -= Time.deltaTime;
            if (curTime < 1E-4f)
            {
                // Set negative so the object is disabled only once per state entry.
                curTime = -1;
                if (go2Disable != null)
                {
                    go2Disable.SetActive(false);
                }
            }
        }      
    }

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        
    }
}
