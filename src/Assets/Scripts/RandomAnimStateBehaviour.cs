/*
 * Entering the state machine sets the Animator integer randomIndex to a random integer from 0 to
 * numAnims−1.
 */
using UnityEngine;

public class RandomAnimStateBehaviour : StateMachineBehaviour
{
    // Public

    public int numAnims;

    // Functions

    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        animator.SetInteger("randomIndex", Random.Range(0, numAnims));
    }
}
