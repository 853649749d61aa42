/*
 * Drives an animated character's eye and mouth textures from three joint transforms. After
 * animation has run each frame, it reads each controller's local position and turns it into a
 * texture scale and offset on that feature's material. Start caches a material and texture per
 * feature. FindAnimatedTexture then derives each texture's height-to-width ratio, which the offset
 * math needs, so this order must hold. The x position picks a frame along U, y shifts U and z
 * shifts V, each scaled by that feature's Max limits. LateUpdate repeats the pass for all three
 * features while layer 0 is not in a transition.
 */
using UnityEngine;


/// <summary>
/// Selects which feature block SetAnimatedTextureOffset2 updates; any other value cast to this enum
/// falls through every branch and changes nothing.
/// </summary>
public enum FacialFeature
{
    LeftEye,
    RightEye,
    Mouth
}


public class AnimatedCharacterFaceManager : MonoBehaviour
{
    //This class tracks 6 objects: L and R eyes, plus the mouth. The bone for each one is a separate pair (bone & anim texture controller), to allow independent bone movement.
    public Transform lEyeObject;
    /// <summary>
    /// The input is this controller's localPosition, not the feature object's: x picks the frame, y
    /// gives the left-right shift and z the up-down shift.
    /// </summary>
    public Transform lEyeJointController;
	/// <summary>
	/// Each Max limit is inverted into an n field and then divided back out, so one controller unit
	/// (0.01 local units) moves the texture by exactly this much in UV; a limit of 0 makes its
	/// inverse infinite, and that term then comes out 0.
	/// </summary>
	public float lEyeMaxLR = 0.05f;
	public float lEyeMaxUpDn = 0.13f;
	public float lEyeMaxScale = 0.13f;
    public Transform rEyeObject;
    public Transform rEyeJointController;
	public float rEyeMaxLR = 0.05f;
	public float rEyeMaxUpDn = 0.13f;
	public float rEyeMaxScale = 0.13f;
    public Transform mouthObject;
    public Transform mouthJointController;
	public float mouthMaxLR = 0.05f;
	public float mouthMaxScale = 0.13f;
					
	private Animator animator;
	
    private Material lEyeMaterial;
    private Material rEyeMaterial;
    private Material mouthMaterial;

    private Texture lEyeTexture;
    private Texture rEyeTexture;
    private Texture mouthTexture;
    /// <summary>
    /// Unlike the other limits this has no initializer, so it stays 0 until set in the Inspector;
    /// mouthUpDn / mouthnUpDn is then a finite value divided by infinity, which is 0.
    /// </summary>
    public float mouthMaxUpDn;

    /// <summary>
    /// Lets exactly one update through during an Animator transition; see LateUpdate.
    /// </summary>
    private bool isFirstFrame = true;
			
    private int lEyeJointScale;
    private float lEyeJointRotX;
    private float lEyeJointRotY;
    private float lEyeJointRotZ;
    private float lEyeJointScaleX;
    private float lEyeCurrentOffsetU;
    private float lEyeCurrentOffsetV;
    private float lEyeCurrentTilingU;
    private float lEyeCurrentTilingV;
    private Vector2 lEyeOffset;
    private Vector2 lEyeTiling;
    private float lEyePrevOffsetU;
    private float lEyePrevOffsetV;
    private float lEyePrevTilingU;
    private float lEyePrevTilingV;
    private float lEyeCurrentOffset;
    private float lEyePreviousOffset;
	
	/// <summary>
	/// Holds height divided by width, not a width: a 128×1024 texture gives 0.125, which the offset
	/// pass uses as the U step per frame index and as the base U tiling.
	/// </summary>
	private float lEyeImgWidth;
	private float lEyeCurFrame;
    private float lEyeLR;
    private float lEyeUpDn;
    private float lEyeSnS;
    private float lEyenLR;
    private float lEyenUpDn;
    private float lEyenScale;
    private float lEyenSquash;
    private float lEyedistortOffset;
    private float lEyerepeatU;
    private float lEyeOffsetU;
    private float lEyeRepeatV;
    private float lEyeOffsetV;

    /// <summary>
    /// Read only as the starting U tiling and as the divisor for distortOffset; with 1,
    /// distortOffset equals nSquash.
    /// </summary>
    private float lEyeNumFrames = 1;
	
    private int rEyeJointScale;
    private float rEyeJointRotX;
    private float rEyeJointRotY;
    private float rEyeJointRotZ;
    private float rEyeJointScaleX;
    private float rEyeCurrentOffsetU;
    private float rEyeCurrentOffsetV;
    private float rEyeCurrentTilingU;
    private float rEyeCurrentTilingV;
    private Vector2 rEyeOffset;
    private Vector2 rEyeTiling;
    private float rEyePrevOffsetU;
    private float rEyePrevOffsetV;
    private float rEyePrevTilingU;
    private float rEyePrevTilingV;
    private float rEyeCurrentOffset;
    private float rEyePreviousOffset;
    
	private float rEyeImgWidth;
	private float rEyeCurFrame;
    private float rEyeLR;
    private float rEyeUpDn;
    private float rEyeSnS;
    private float rEyenLR;
    private float rEyenUpDn;
    private float rEyenScale;
    private float rEyenSquash;
    private float rEyedistortOffset;
    private float rEyerepeatU;
    private float rEyeOffsetU;
    private float rEyeRepeatV;
    private float rEyeOffsetV;

	private float rEyeNumFrames = 1;

    private int mouthJointScale;
    private float mouthJointRotX;
    private float mouthJointRotY;
    private float mouthJointRotZ;
    private float mouthJointScaleX;
    private float mouthCurrentOffsetU;
    private float mouthCurrentOffsetV;
    private float mouthCurrentTilingU;
    private float mouthCurrentTilingV;
    private Vector2 mouthOffset;
    private Vector2 mouthTiling;
    private float mouthPrevOffsetU;
    private float mouthPrevOffsetV;
    private float mouthPrevTilingU;
    private float mouthPrevTilingV;
    private float mouthCurrentOffset;
    private float mouthPreviousOffset;

	private float mouthImgWidth;
	private float mouthCurFrame;
    private float mouthLR;
    private float mouthUpDn;
    private float mouthSnS;
    private float mouthnLR;
    private float mouthnUpDn;
    private float mouthnScale;
    private float mouthnSquash;
    private float mouthdistortOffset;
    private float mouthrepeatU;
    private float mouthOffsetU;
    private float mouthRepeatV;
    private float mouthOffsetV;
	
	private float mouthNumFrames = 1;

    /// <summary>
    /// Materials and textures must be cached before FindAnimatedTexture reads them, and the ratios
    /// it computes must exist before the first offset pass.
    /// </summary>
    void Start()
    {
        animator = GetComponent<Animator>();

        // Renderer.material hands back a per-renderer material instance, so offsets written here
        // affect only this feature's renderer. Each of the three feature objects needs a Renderer
        // with a main texture.
        lEyeMaterial = lEyeObject.GetComponent<Renderer>().material;
        lEyeTexture = lEyeMaterial.mainTexture;

        rEyeMaterial = rEyeObject.GetComponent<Renderer>().material;
        rEyeTexture = rEyeMaterial.mainTexture;

        mouthMaterial = mouthObject.GetComponent<Renderer>().material;
        mouthTexture = mouthMaterial.mainTexture;

        FindAnimatedTexture();

        // Applies the controller poses once at startup, so the faces are correct before the first
        // LateUpdate.
        SetAnimatedTextureOffset2(FacialFeature.LeftEye);
        SetAnimatedTextureOffset2(FacialFeature.RightEye);
        SetAnimatedTextureOffset2(FacialFeature.Mouth);
    }


    void LateUpdate() // Using LateUpdate allows us to set the animated values after the animations have played for the current frame
					  // Animations don't play during transitions (that's why we check for transitions) but we have to update anyway
					  // to fix jitter.
    {
        // Updates every frame outside a layer-0 transition. isFirstFrame is cleared only in the
        // transition branch, so only the first transition frame seen in this component's lifetime
        // gets an update. Later transition frames keep the last written values.
        if (animator.IsInTransition(0) == false)
        {
            SetAnimatedTextureOffset2(FacialFeature.LeftEye);
            SetAnimatedTextureOffset2(FacialFeature.RightEye);
            SetAnimatedTextureOffset2(FacialFeature.Mouth);
        }
		else if(isFirstFrame)
		{
			 SetAnimatedTextureOffset2(FacialFeature.LeftEye);
             SetAnimatedTextureOffset2(FacialFeature.RightEye);
             SetAnimatedTextureOffset2(FacialFeature.Mouth);
			isFirstFrame = false;
		}
    }


    /// <summary>
    /// Stores each texture's height/width ratio and sets an initial U tiling of NumFrames by 1. The
    /// offset pass overwrites that tiling right away.
    /// </summary>
    void FindAnimatedTexture()
    {
		lEyeImgWidth = (float)lEyeTexture.height / (float)lEyeTexture.width;
        Vector2 leyeTileXY = new Vector2(lEyeNumFrames, 1);
        lEyeMaterial.SetTextureScale("_MainTex", leyeTileXY);

        rEyeImgWidth = (float)rEyeTexture.height / (float)rEyeTexture.width;
        Vector2 reyeTileXY = new Vector2(rEyeNumFrames, 1);
        rEyeMaterial.SetTextureScale("_MainTex", reyeTileXY);

        mouthImgWidth = (float)mouthTexture.height / (float)mouthTexture.width;
        Vector2 mouthTileXY = new Vector2(mouthNumFrames, 1);
        mouthMaterial.SetTextureScale("_MainTex", mouthTileXY);
    }


    /// <summary>
    /// Maps a negative angle into 0–360 and returns non-negative angles unchanged: -90 becomes 90 %
    /// 360 = 90, then 360 - 90 = 270.
    /// </summary>
    private static float UnwrapAngle(float angle)
    {
        if (angle >= 0)
            return angle;
        angle = -angle % 360;
        return 360 - angle;

    }
	
	/// <summary>
	/// Recomputes one feature's tiling and offset from its controller each call and writes both to
	/// _MainTex. The three branches use the same formulas on separate field sets.
	/// </summary>
	void SetAnimatedTextureOffset2(FacialFeature facialFeature)
	{
		if(facialFeature == FacialFeature.LeftEye)
		{
            // Negative local x selects the frame: x = -0.03 gives -0.03 × -100 = 3, rounded to the
            // nearest whole frame.
            lEyeCurFrame  = Mathf.RoundToInt(lEyeJointController.transform.localPosition.x * -100);
            lEyeLR        = lEyeJointController.transform.localPosition.y * 100;
            lEyeUpDn      = lEyeJointController.transform.localPosition.z * 100;
            lEyenLR       = (1 / lEyeMaxLR);
            lEyenUpDn     = (1 / lEyeMaxUpDn);
            lEyenScale    = (1 / lEyeMaxScale);
            // Dividing by the inverted scale is the same as SnS × MaxScale, so SnS 1 with MaxScale
            // 0.13 gives nSquash 0.13.
            lEyenSquash   = lEyeSnS / lEyenScale;
            lEyedistortOffset = lEyenSquash / lEyeNumFrames;
            lEyerepeatU   = lEyeImgWidth * (1 / (lEyenSquash + 1.001f));
            lEyeOffsetU   = lEyeImgWidth * lEyeCurFrame + (lEyedistortOffset / 2) + lEyeLR / lEyenLR;
            lEyeRepeatV   = lEyenSquash + 1.001f;
            lEyeOffsetV   = (lEyeImgWidth * (1 / (lEyenSquash + 1.001f))) + 0.75f + lEyeUpDn / lEyenUpDn;
            // U tiling is one frame's width shrunk by the squash factor. With ImgWidth 0.125,
            // nSquash 0 gives 0.125 / 1.001 ≈ 0.1249, and nSquash 0.13 gives 0.125 / 1.131 ≈
            // 0.1105.
            lEyerepeatU   = lEyeImgWidth * (1 / (lEyenSquash + 1.001f));
            // Frame 3 with ImgWidth 0.125, nSquash 0.13 (half of distortOffset is 0.065) and LR 1
            // with MaxLR 0.05 gives 0.375 + 0.065 + 0.05 = 0.49.
            lEyeOffsetU   = lEyeImgWidth * lEyeCurFrame + (lEyedistortOffset / 2) + lEyeLR / lEyenLR;
            lEyeRepeatV   = lEyenSquash + 1.001f; //1.001f is to help with gap and jitter issues at the end of the repeat
            // With nSquash 0.13 the first term is -0.065 / 1.131 ≈ -0.0575, which is then added to
            // UpDn × MaxUpDn; with nSquash 0 only the up-down term remains.
            lEyeOffsetV   = (1 / -(lEyenSquash + 1.001f)) * (lEyenSquash / 2) + lEyeUpDn / lEyenUpDn;
            lEyeMaterial.SetTextureScale("_MainTex", new Vector2(lEyerepeatU, lEyeRepeatV));
            lEyeMaterial.SetTextureOffset("_MainTex", new Vector2(lEyeOffsetU, lEyeOffsetV));
        
        }
        else if(facialFeature == FacialFeature.RightEye)
        {            
            // Same steps as the left eye, reading the right-eye controller and limits.
            rEyeCurFrame = Mathf.RoundToInt(rEyeJointController.transform.localPosition.x * -100);
            rEyeLR       = rEyeJointController.transform.localPosition.y * 100;
            rEyeUpDn     = rEyeJointController.transform.localPosition.z * 100;
            rEyenLR      = (1 / rEyeMaxLR);
            rEyenUpDn    = (1 / rEyeMaxUpDn);
            rEyenScale   = (1 / rEyeMaxScale);
            rEyenSquash  = rEyeSnS / rEyenScale;
            rEyedistortOffset = rEyenSquash / rEyeNumFrames;
            rEyerepeatU  = rEyeImgWidth * (1 / (rEyenSquash + 1.001f));
            rEyeOffsetU  = rEyeImgWidth * rEyeCurFrame + (rEyedistortOffset / 2) + rEyeLR / rEyenLR;
            rEyeRepeatV  = rEyenSquash + 1.001f;
            rEyeOffsetV  = (rEyeImgWidth * (1 / (rEyenSquash + 1.001f))) + 0.75f + rEyeUpDn / rEyenUpDn;
            rEyerepeatU   = rEyeImgWidth * (1 / (rEyenSquash + 1.001f));
            rEyeOffsetU   = rEyeImgWidth * rEyeCurFrame + (rEyedistortOffset / 2) + rEyeLR / rEyenLR;
            rEyeRepeatV   = rEyenSquash + 1.001f; //1.001f is to help with gap and jitter issues at the end of the repeat
            rEyeOffsetV   = (1 / -(rEyenSquash + 1.001f)) * (rEyenSquash / 2) + rEyeUpDn / rEyenUpDn;
            rEyeMaterial.SetTextureScale("_MainTex", new Vector2(rEyerepeatU, rEyeRepeatV));
            rEyeMaterial.SetTextureOffset("_MainTex", new Vector2(rEyeOffsetU, rEyeOffsetV));
        
        }
        else if(facialFeature == FacialFeature.Mouth) 
        {
            // Same steps again for the mouth. Its up-down term depends on mouthMaxUpDn, which has
            // no default.
            mouthCurFrame = Mathf.RoundToInt(mouthJointController.transform.localPosition.x * -100);
            mouthLR       = mouthJointController.transform.localPosition.y * 100;
            mouthUpDn     = mouthJointController.transform.localPosition.z * 100;
            mouthnLR      = (1 / mouthMaxLR);
            mouthnUpDn    = (1 / mouthMaxUpDn);
            mouthnScale   = (1 / mouthMaxScale);
            mouthnSquash  = mouthSnS / mouthnScale;
            mouthdistortOffset = mouthnSquash / mouthNumFrames;
            mouthrepeatU  = mouthImgWidth * (1 / (mouthnSquash + 1.001f));
            mouthOffsetU  = mouthImgWidth * mouthCurFrame + (mouthdistortOffset / 2) + mouthLR / mouthnLR;
            mouthRepeatV  = mouthnSquash + 1.001f;
            mouthOffsetV  = (mouthImgWidth * (1 / (mouthnSquash + 1.001f))) + 0.75f + mouthUpDn / mouthnUpDn;
            mouthrepeatU = mouthImgWidth * (1 / (mouthnSquash + 1.001f)); 
            mouthOffsetU = mouthImgWidth * mouthCurFrame + (mouthdistortOffset / 2) + mouthLR / mouthnLR;
            mouthRepeatV = mouthnSquash + 1.001f; //1.001f is to help with gap and jitter issues at the end of the repeat
            mouthOffsetV = (1 / -(mouthnSquash + 1.001f)) * (mouthnSquash / 2) + mouthUpDn / mouthnUpDn;
            mouthMaterial.SetTextureScale("_MainTex", new Vector2(mouthrepeatU, mouthRepeatV));
            mouthMaterial.SetTextureOffset("_MainTex", new Vector2(mouthOffsetU, mouthOffsetV));
        }
	}
	

}
