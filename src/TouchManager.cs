/*
 * Turns touch input into mouse-style messages (OnMouseEnter, OnMouseOver, OnMouseExit,
 * OnMouseDown, OnMouseUp) sent through SendMessage to this object's components. Each frame Update
 * casts a ray from the relevant touch, built by FindHitRay, and compares the hit collider with
 * this object's own collider to update the pressed and hovering flags, the hold timer and the last
 * position. With one touch every message can fire, and a release before LongClickUpDownTime sends
 * a down/up pair. With two touches only the second is followed, and only while the first stays
 * still. The long-tap and movement flags are static, so every instance reads and writes the same
 * values.
 */
using UnityEngine;

public class TouchManager : MonoBehaviour {

	protected bool bIsDown = false;
	protected bool bIsOver = false;
    protected static bool _bMove = false;
    /// <summary>
    /// Seconds the touch has been held on this collider, reset on Began and grown by Time.deltaTime
    /// only in one-touch Stationary and Moved frames; at 60 fps that is about 0.0167 per frame, so
    /// 0.4 is reached after roughly 24 frames.
    /// </summary>
    protected float fClickTime = 0;

    public float LongClickUpDownTime = 0.4f;

    /// <summary>
    /// Static, so it reflects whichever TouchManager instance last changed it.
    /// </summary>
    protected static bool bLongTap = false;
    public static bool LongTap {
        get { return bLongTap; }
        protected set { ; }
    }

    protected Vector2 vLastPos = new Vector2();

    public static bool bMove {
        get { return _bMove; }
        protected set { ; }
    }

	void Update () {
		Touch[] _lstTouches = Input.touches;
		// With no touches only the pressed flag is cleared; hovering, the timer and both static
		// flags keep their values.
		if (_lstTouches.Length == 0) {
			if (bIsDown) bIsDown = false;
			return;
		}
		
		if (_lstTouches.Length == 1) {
			Touch touch = _lstTouches[0];
			RaycastHit _hitGuideObject;
			if (Physics.Raycast(FindHitRay(touch.position), out _hitGuideObject)) {
				switch (touch.phase) {
                    case TouchPhase.Began: {
                            // A new touch on another collider ends any hover on this one.
                            if (_hitGuideObject.collider == collider) {
                                bIsDown = true;
                                bIsOver = true;
                                fClickTime = 0;
                                vLastPos = touch.position;

                                SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver );
                            }
                            else {
                                if (bIsOver) {
                                    bIsOver = false;
                                    SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver );
                                }
                            }
                        } break;

                    case TouchPhase.Stationary: {
                            if (_hitGuideObject.collider == collider) {
                                if (bIsDown) fClickTime += Time.deltaTime;
                                if (!bIsOver) {
                                    bIsOver = true;
                                    vLastPos = touch.position;
                                    SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
                                }

                                // No message marks a long tap; other code has to poll LongTap.
                                if (bIsDown && fClickTime >= LongClickUpDownTime) {
                                    bLongTap = true;
                                }

                                SendMessage("OnMouseOver", SendMessageOptions.DontRequireReceiver );
                            }
                        }break;

					case TouchPhase.Moved: {
							if (_hitGuideObject.collider == collider) {
                                if (bIsDown) fClickTime += Time.deltaTime;
                                if (!bIsOver) {
                                    bIsOver = true;
                                    SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
                                }

                                // OnMouseOver is sent only when the touch has moved since the
                                // stored position.
                                if (vLastPos != touch.position) {
                                    vLastPos = touch.position;
                                    SendMessage("OnMouseOver", SendMessageOptions.DontRequireReceiver);
                                }
							}
							else {
                                if (bIsOver) {
                                    bIsOver = false;
                                    // Sliding off the collider cancels the long tap but leaves
                                    // bIsDown and the timer as they were.
                                    bLongTap = false;
                                    SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver );
                                }
							}
                            // Set for any moving touch whose ray hits some collider, whether or
                            // not it is this one.
                            _bMove = true;
						}break;
					case TouchPhase.Ended: {
                            if (_hitGuideObject.collider == collider) {
                                if (bIsDown) {
                                    bIsDown = false;
                                    bLongTap = false;

                                    // Example: released after 0.25 s with the 0.4 default gives
                                    // OnMouseDown then OnMouseUp back to back; a hold of 0.4 s or
                                    // more sends neither.
                                    if( fClickTime < LongClickUpDownTime ) {
                                        SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver );
                                        SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver );
                                    }
                                }
                            }
                            // Cleared on release over any collider, not only this one.
                            _bMove = false;
						}break;
					case TouchPhase.Canceled: {
						}break;
				}
			} else if (touch.phase == TouchPhase.Ended) {
				// A release that hits no collider clears the shared flags without sending
				// OnMouseExit.
				bIsDown = false;
				bLongTap = false;
				_bMove = false;
			}
		}

		if (_lstTouches.Length == 2) {
			// The second touch is tracked only while the first stays stationary; three or more
			// touches are ignored entirely.
			if (_lstTouches[0].phase != TouchPhase.Stationary) return;
			Touch touch = _lstTouches[1];
			RaycastHit _hitGuideObject;
            if (Physics.Raycast(FindHitRay(touch.position), out _hitGuideObject)) {
				switch (touch.phase) {
                    case TouchPhase.Began: {
                            if (_hitGuideObject.collider == collider) {
                                // Unlike the one-touch path, the timer is neither reset nor
                                // advanced here, so no long tap can start from a second finger.
                                bIsDown = true;
                                bIsOver = true;
                                vLastPos = touch.position;

                                SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver );
                            }
                        } break;

                    case TouchPhase.Stationary: {
                            if (_hitGuideObject.collider == collider) {
                                if (!bIsOver) {
                                    bIsOver = true;
                                    vLastPos = touch.position;

                                    SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
                                }
                            }
                        } break;

					case TouchPhase.Moved: {
							if (_hitGuideObject.collider == collider) {
                                if (!bIsOver) {
                                    bIsOver = true;
                                    SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
                                }

                                if (vLastPos != touch.position) {
                                    vLastPos = touch.position;

                                    SendMessage("OnMouseOver", SendMessageOptions.DontRequireReceiver);
                                }
							}
							else {
                                if (bIsOver) {
                                    bIsOver = false;
                                    SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver );
                                }
							}
						}break;
					case TouchPhase.Ended: {
							if (_hitGuideObject.collider == collider) {
								// Release of the second touch only clears the pressed flag; it
								// sends no click messages and leaves the static flags alone.
								if (bIsDown) {
									bIsDown = false;
								}
							}
						}break;
					case TouchPhase.Canceled: {
						}break;
				}
			}
		}
	}

	/// <summary>
	/// Uses the first child of the main camera's object that has a Camera component, falling back
	/// to the main camera itself when no child has one.
	/// </summary>
	private Ray FindHitRay(Vector2 touchPosition) {
        int _count = Camera.main.gameObject.transform.childCount;
        for (int _i = 0; _i < _count; _i++) {
			Camera _camera = Camera.main.gameObject.transform.GetChild (_i).GetComponent<Camera>();
			if (_camera != null) {
				return _camera.ScreenPointToRay(touchPosition);
			}	
		}
		return Camera.main.ScreenPointToRay(touchPosition);
	}
}
