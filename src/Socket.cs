/*
 * Moves one socket from from to to at a fixed speed after a start delay and reports to its
 * Director. A non-coin socket running more than 1.5 units past the fork while the level runs fails
 * the level. HasMatched predicts the position after the fork's plug time to decide a catch, OnPlug
 * then fades the sprite through iTween, and Stop removes that tween.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Socket : MonoBehaviour
{
    public enum Position
    {
        Close, 
        Middle, 
        Far
    }

    public bool     coinSocket;
    public int      coinSocketCost = 10;

    public float    maxSpeedFirstLevels;

    /// <summary>
    /// HasMatched picks between these two x-distance limits.
    /// </summary>
    public float    codirectionalTolerance;
    public float    noneCodirectionalTolerance;

    [HideInInspector]
    public Vector3          from;
    [HideInInspector]
    public Vector3          to;
    [HideInInspector]
    public Director         director;
    [HideInInspector]
    public float            extraDelay;
    [HideInInspector]
    public Position         position;
    [HideInInspector]
    public float            speed;
    [HideInInspector]
    public float            moveSpeed;
    /// <summary>
    /// Applied to speed in Start.
    /// </summary>
    public float            speedMult = 1;

    public bool             needToPlug = true;

    void Update()
    {
        var fork = director.fork;

        if (fork != null && !coinSocket)
        {
			if (!director.failed && director.levelStarted)
			{
				// Past means beyond the fork in the direction of travel, measured on x only.
				bool isGoingToRight = to.x > from.x; 

				if (isGoingToRight && gameObject.transform.position.x - fork.gameObject.transform.position.x > 1.50f)
				    director.OnFailed();
				else
				if (!isGoingToRight && fork.gameObject.transform.position.x - gameObject.transform.position.x > 1.50f)
		            director.OnFailed();
			}
        }

        // moveSpeed is units per second; MoveTowards stops exactly at to.
        gameObject.transform.position = Vector3.MoveTowards(gameObject.transform.position, to, moveSpeed * Time.deltaTime);

		var sqrPos = (gameObject.transform.position - to).sqrMagnitude;

		// On reaching the target, a socket still in play that has to be plugged fails the level;
		// otherwise (a dismissed socket too) only this component is removed and the GameObject stays.
		if (sqrPos < 0.00001f)
        {
			if (needToPlug && director.sockets.Contains(this))
                director.OnFailed();
            else
                OnFinish();			
        }
    }

    void Start()
    {
        transform.position = from;

        moveSpeed = speed;
        moveSpeed *= speedMult;                                       

        // Example: speed 8.5 with a cap of 7 moves at 7 while director.level is at most
        // firstLevelsCount.
        if (director.level < director.firstLevelsCount + 1 && moveSpeed > maxSpeedFirstLevels)
            moveSpeed = maxSpeedFirstLevels;                

        // The socket stays still at from until the extra delay has passed.
        enabled = false;
        StartCoroutine(DelayedStart());
    }

    IEnumerator DelayedStart()
    {
        yield return new WaitForSeconds(extraDelay);

        gameObject.transform.position = from;
        enabled = true;
    }

    void OnFinish()
    {
        Destroy(this);
    }

    public void Stop()
    {
        // Removes the fade tween started by OnPlug.
        Destroy(GetComponent<iTween>());
    }

    public bool HasMatched(Fork fork)
    {        
        var isGoingToRight = to.x > from.x; 
        // Example: moveSpeed 7 and plugTime 0.1 look 0.7 units ahead along the path.
        var nextPosition = transform.position + (to - from).normalized * moveSpeed * fork.plugTime;
        var tolerance = codirectionalTolerance;

        // The other tolerance applies when the socket goes right, fork.nextMovingLeft is false and
        // the socket is still left of the fork, or in the mirrored case.
        if (isGoingToRight && !fork.nextMovingLeft)
        {            
            if (transform.position.x < fork.transform.position.x)
            {
                tolerance = noneCodirectionalTolerance;
            }
        }
        
        if (!isGoingToRight && fork.nextMovingLeft)
        {            
            if (transform.position.x > fork.transform.position.x)            
            { 
                tolerance = noneCodirectionalTolerance;
            }

        }

        return Mathf.Abs(fork.transform.position.x - nextPosition.x) < tolerance;
    }

    public void OnPlug(float plugTime)
    {
        // iTween calls OnPlugUpdate by name with each value from 1 down to 0.2.
        iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0.2f, "time", plugTime, "onupdate", "OnPlugUpdate"));
    }

    public void OnPlugUpdate(float alpha)
    {
        // Color is a struct, so the copy is edited and written back.
        var color = gameObject.GetComponent<SpriteRenderer>().color;

        color.a = alpha;

        gameObject.GetComponent<SpriteRenderer>().color = color;
    }
}
