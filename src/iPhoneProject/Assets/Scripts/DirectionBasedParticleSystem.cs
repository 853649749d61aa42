/*
 * On Start, plays each of the four assigned emitters whose flag is set. The flags are read only
 * once, so changing them after Start has no effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class DirectionBasedParticleSystem : MonoBehaviour {


	[SerializeField]
	private ParticleSystem topEmitter;

	[SerializeField]
	private ParticleSystem leftEmitter;

	[SerializeField]
	private ParticleSystem rightEmitter;

	[SerializeField]
	private ParticleSystem bottomEmitter;

	public bool emitTop = true, emitLeft = true, emitRight = true, emitBottom = true;


    void Start()
    {
    	EmitParticles();
    }

    // Update is called once per frame
    void Update()
    {

    }

    void EmitParticles()
    {
    	if(emitTop)
    		topEmitter.Play();

    	if(emitLeft)
    		leftEmitter.Play();

    	if(emitRight)
    	 	rightEmitter.Play();

    	if(emitBottom)
    		bottomEmitter.Play();
    }
}
