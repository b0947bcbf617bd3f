/*
 * Steps an Animator through four cumulative states on key presses, with E moving forward and Q
 * moving back. Each press sets a direction float and then applies the state. The index is clamped
 * to 0..3, so the bools only ever switch on as a prefix: constructed, then connected, then
 * satisfied.
 */
using System;
using UnityEngine;

public class AnimationTestController : MonoBehaviour
{
    private int currentIndex;
    private Animator _animator;
    void Awake()
    {
        this._animator = GetComponent<Animator>();
    }

    void Start()
    {
        this.SetState();
    }

    void SetState()
    {
        // The clamped value is written back into currentIndex, so extra presses don't pile up past
        // the ends. For example, Q at 0 gives -1, which is stored as 0, and E at 3 gives 4, which
        // is stored as 3.
        currentIndex = Math.Max(currentIndex, 0);
        currentIndex = Math.Min(currentIndex, 3);
        Debug.Log(currentIndex);
        switch (currentIndex)
        {
            case 0:
                this._animator.SetBool("constructed", false);
                this._animator.SetBool("connected", false);
                this._animator.SetBool("satisfied", false);
                break;

            case 1:
                this._animator.SetBool("constructed", true);
                this._animator.SetBool("connected", false);
                this._animator.SetBool("satisfied", false);
                break;

            case 2:
                this._animator.SetBool("constructed", true);
                this._animator.SetBool("connected", true);
                this._animator.SetBool("satisfied", false);
                break;

            case 3:
                this._animator.SetBool("constructed", true);
                this._animator.SetBool("connected", true);
                this._animator.SetBool("satisfied", true);
                break;
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.E))
        {
            currentIndex++;
            // This is set before SetState, so the new direction is already on the Animator when
            // the bools change.
            this._animator.SetFloat("constructionDirection",1);
            this.SetState();
        }

        if (Input.GetKeyDown(KeyCode.Q))
        {
            currentIndex--;
            this._animator.SetFloat("constructionDirection",-1);
            this.SetState();
        }
    }
}
