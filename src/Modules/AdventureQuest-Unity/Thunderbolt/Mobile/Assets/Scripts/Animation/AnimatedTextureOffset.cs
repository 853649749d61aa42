using UnityEngine;

public class AnimatedTextureOffset : MonoBehaviour
{
    
    //Script to animate texture using a bone on a character.
    private Animator animator;
    public int frameRate = 30;
    public GameObject jointController;
    private int jointScale;
    private float jointRotX;
    private float jointRotY;
    private float jointRotZ;
    private float jointScaleX;
    private float currentOffsetU;
    private float currentOffsetV;
    private float currentTilingU;
    private float currentTilingV;
    private Vector2 offset;
    private Vector2 tiling;
    private float prevOffsetU;
    private float prevOffsetV;
    private float prevTilingU;
    private float prevTilingV;
    private float currentOffset;
    private float previousOffset;
    private float timer;
    private bool isFirstFrame = true;
    private float imgWidth;
    private float numFrames = 1;
    private Material material;
    
    //Put in 0.8, 0.16, or the like to take advantage of my recent decision to add in a set squash and stretch
    public float maxLR = .05f;
    public float maxUpDn = .13f;
    public float maxScale = .13f;
    [SerializeField] private float tempOffsetX;
    
    
    public float curFrame;
    public float LR;
    public float upDn;
    public float SnS;
    public float nLR;
    public float nUpDn;
    public float nScale;
    public float nSquash;
    public float distortOffset;
    public float repeatU;
    public float offsetU;
    public float repeatV;
    public float offsetV;
    public bool eyes;

    void Start()
    {
        enabled = FindAnimatedTexture();
        
        // Get a reference to the animator component on this gameobject or a parent
        animator = GetComponentInParent<Animator>();

        // When the script starts, set the offset once
        SetAnimatedTextureOffset2();
    }


    void LateUpdate()   // Using LateUpdate allows us to set the animated values after the animations have played for the current frame
    {
        // Animations don't play during transitions (that's why we check for transitions) but we have to update anyway
        // to fix jitter.

        if (animator.IsInTransition(0) == false)
        {
            SetAnimatedTextureOffset2();
        }
        else if (isFirstFrame)
        {
            SetAnimatedTextureOffset2();
            isFirstFrame = false;
        }
    }

    bool FindAnimatedTexture()
    {
        if (GetComponent<Renderer>() == null)
        {
            print("Error in AnimatedTextureOffset: Could not find a renderer on this object.");
            return false;
        }
        if (jointController == null){ 
            print("Error in AnimatedTextureOffset: Could not find joint");
            return false;
        }
        //SET ALL VALUES
        material = GetComponent<Renderer>().material;
        Texture texture = GetComponent<Renderer>().material.mainTexture;
        imgWidth = (float)texture.height / (float)texture.width;
        Vector2 tileXY = new Vector2(numFrames, 1);
        material.SetTextureScale("_MainTex", tileXY);
                
        return true;
    }

    
    
    private static float UnwrapAngle(float angle)
    {
        if (angle >= 0)
            return angle;
        angle = -angle % 360;
        return 360 - angle;
    }

    void SetAnimatedTextureOffset2()
    {
        if(timer <= 0.0f || isFirstFrame == true)
        {
            
            curFrame  = Mathf.RoundToInt(jointController.transform.localPosition.x * -100);
            LR        = jointController.transform.localPosition.y * 100;
            upDn      = jointController.transform.localPosition.z * 100;
            nLR       = (1 / maxLR);
            nUpDn     = (1 / maxUpDn);
            nScale    = (1 / maxScale);
            nSquash   = SnS / nScale;
            distortOffset = nSquash / numFrames;
        
            if(eyes == true)
            {
                repeatU   = imgWidth * (1 / (nSquash + 1.001f));
                offsetU   = imgWidth * curFrame + ( distortOffset / 2 ) + LR / nLR;
                repeatV   = nSquash + 1.001f;
                offsetV   = (imgWidth * ( 1 / ( nSquash + 1.001f ) ) ) + 0.75f + upDn / nUpDn;
            }
            else
            {
                repeatU   = imgWidth * (1 / (nSquash + 1.001f));
                offsetU   = imgWidth * curFrame + ( distortOffset / 2 ) + LR / nLR + tempOffsetX;    
                repeatV   = nSquash + 1.001f; //1.001f is to help with gap and jitter issues at the end of the repeat
                offsetV   = (1 / -(nSquash + 1.001f)) * (nSquash / 2) + upDn / nUpDn;   
            }
            material.SetTextureScale("_MainTex", new Vector2(repeatU, repeatV));
            material.SetTextureOffset("_MainTex", new Vector2(offsetU, offsetV));
            timer = 1f / frameRate;
        } else {
            timer -= Time.deltaTime;
        }
    }

}
