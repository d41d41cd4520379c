/*
 * Turns each frame's mouse or touch input into one of three states (none, navigate, scroll), a
 * screen position, its world-space equivalent and a wheel zoom amount. update uses touch handling
 * when any touch exists and mouse handling otherwise. It then converts the position through the
 * main camera and passes the new and previous state to the caller's callback. The last positions
 * hold frame-to-frame deltas, except on a state change, when they are reset to the current
 * position after the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class InputHandler
{

	public class InputTouch
	{
		private Vector2 mPosition;
		private Vector2 mPositionLast;

		private TouchPhase mTouchPhase;

		internal InputTouch(Vector2 position, Vector2 positionLast, TouchPhase touchPhase)
		{
			mPosition = position;
			mPositionLast = positionLast;
			mTouchPhase = touchPhase;
		}

		public Vector2 Position
		{
			get
			{
				return mPosition;
			}
		}

		public Vector2 PositionLast
		{
			get
			{
				return mPositionLast;
			}
		}

		public TouchPhase TouchPhase
		{
			get
			{
				return mTouchPhase;
			}
		}
	}


	private InputTouch[] mTouches;
	private int mTouchesNum;

	public enum InputState
	{
		None = 0,
		Navigate = 1,
		Scroll = 2
	}

    public delegate void ProcessState(InputState state, InputState lastState);

	private InputState mState;

	private Vector2 mPosition;
	private Vector2 mPositionLast;

    private Vector2 mWorldPosition;
    private Vector2 mWorldPositionLast;

	private Vector2 mBeginNavigatePosition;

	private float mRelativeZoom;

	public InputHandler()
	{
		// Slot 0 is filled in Navigate; slots 0 and 1 are filled in Scroll.
		mTouches = new InputTouch[2];
		mTouches[0] = null;
		mTouches[1] = null;
		mTouchesNum = 0;

		mState = InputState.None;

		mPosition = new Vector2(0, 0);
        mWorldPosition = new Vector2(0, 0);

		mRelativeZoom = 0f;
	}

	public void update(ProcessState processState)
	{
		InputState lastState = State;
        
		if (Input.touches.Length > 0)
		{
			checkTouches();
		}
		else
		{
			checkMouse();
		}


		// On desktop the world position is refreshed every frame. On other devices, idle frames
		// are skipped unless the wheel moved or a state has just ended.
		if (State != InputState.None || 
            SystemInfo.deviceType == DeviceType.Desktop ||
		    lastState != InputState.None || 
		    mRelativeZoom != 0)
		{
            //convert
		    mWorldPositionLast = mWorldPosition;
		    Vector3 pos = Camera.main.ScreenToWorldPoint(mPosition);
            mWorldPosition = new Vector2(pos.x, pos.y);

            if (processState != null)
		    {
		        processState(State, lastState); // tell subscribers we got state...
            }

		    // Because the reset comes after the callback, the callback still sees the real
		    // movement of the transition frame, and the next frame's delta starts from zero.
		    if (State != lastState)
		    {
		        mPositionLast = mPosition;
		        mWorldPositionLast = mWorldPosition;

		        if (State == InputState.Navigate)
		        {
		            mBeginNavigatePosition = mPosition;
		        }
		    }
		}
	}


	private void checkMouse()
	{
		InputState inputState = InputState.None;

		bool lmb = Input.GetMouseButton(0);
		bool rmb = Input.GetMouseButton(1);

		mRelativeZoom = Input.GetAxis("Mouse ScrollWheel");

		// The right button wins when both buttons are held.
		if (rmb)
		{
			inputState = InputState.Scroll;
		}
		else if (lmb)
		{
			inputState = InputState.Navigate;
		}
		else
		{
			inputState = InputState.None;
		}

        mPositionLast = mPosition;
        mPosition = Input.mousePosition;

		if (inputState != State)
		{
			State = inputState;
		}
	}

	private void checkTouches()
	{

		InputState newState = State;

		List<Touch> activeTouches = new List<Touch>();

		foreach (var touch in Input.touches)
		{
			// Ended and canceled touches are not counted as active.
			if (touch.phase == TouchPhase.Began ||
				touch.phase == TouchPhase.Moved ||
				touch.phase == TouchPhase.Stationary)
			{
				activeTouches.Add(touch);
			}
		}

		int nTouchNum = activeTouches.Count;

		// mTouchesNum still holds the previous frame's count here. A gesture only starts from zero
		// touches, and Navigate also needs its single touch to have just begun. Example: in
		// Scroll, lifting one finger keeps Scroll for that frame (previous count 2) and gives None
		// on the next frame.
		switch (State)
		{
			case InputState.None:
				if (mTouchesNum == 0)
				{
					if (nTouchNum == 1 && Input.touches[0].phase == TouchPhase.Began)
					{
						newState = InputState.Navigate;
					}
					else if (nTouchNum == 2)
					{
						newState = InputState.Scroll;
					}
				}
				break;
			case InputState.Navigate:
				if (mTouchesNum == 1)
				{
					if (nTouchNum != 1)
					{
						newState = (nTouchNum == 2) ? InputState.Scroll : InputState.None;
					}
				}
				break;
			case InputState.Scroll:
				if (mTouchesNum == 2)
				{
					// pri scrollu mi nezalezi na tom, kolik je touchu aktivnich, radsi je tur
				}
				else
				{
					newState = InputState.None;
				}
				break;
		}

		mTouchesNum = nTouchNum;
		for (int i = 0; i < 2; ++i)
		{
			// The enum value serves as the slot count: 0 for None, 1 for Navigate, 2 for Scroll.
			if (i < (int)newState && i < activeTouches.Count)
			{
				// The last position is rebuilt by subtracting this frame's delta from the current
				// position.
				mTouches[i] = new InputTouch(activeTouches[i].position, activeTouches[i].position - activeTouches[i].deltaPosition, activeTouches[i].phase);
			}
			else
			{
				mTouches[i] = null;
			}
		}

		mPositionLast = mPosition;
		if (mTouches[1] != null)
		{
			// With two touches, the position is their midpoint.
			mPosition = (mTouches[0].Position + mTouches[1].Position) / 2.0f;
		}
		else if (mTouches[0] != null)
		{
			mPosition = mTouches[0].Position;
		}
		else
		{
			if (Input.touches.Length == 0)
			{
                mPosition  = new Vector2 (0, 0);
			}
			else if (Input.touches.Length == 1)
			{
				mPosition = Input.touches[0].position;
			}
			else
			{
				mPosition = (Input.touches[0].position + Input.touches[1].position) / 2.0f;
			}
		}

		if (newState != State)
		{
			State = newState;
		}
	}

	public InputState State
	{
		get
		{
			return mState;
		}
		internal set
		{
			// Assigning the current state does nothing.
			if (mState == value)
			{
				return;
			}
			mState = value;
		}
	}

	public Vector2 Position
	{
		get
		{
			return mPosition;
		}
	}

	public Vector2 PositionLast
	{
		get
		{
			return mPositionLast;
		}
	}

	public Vector2 WorldPosition
	{
	    get
	    {
	        return mWorldPosition;
	    }
	}

    public Vector2 WorldPositionLast
    {
        get
        {
            return mWorldPositionLast;
        }
    }

	public Vector2 BeginNavigatePosition
	{
		get
		{
			return mBeginNavigatePosition;
		}
	}

	public float RelativeZoom
	{
		get
		{
			return mRelativeZoom;
		}
	}
}
