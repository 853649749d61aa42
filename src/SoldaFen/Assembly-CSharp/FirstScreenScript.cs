using UnityEngine;
using UnityEngine.UI;
using Firebase.Auth;
using System;

/* Used To manage the screens at the beginning of the game (Login,Register,Main Menu, Multiplayer)
 */

public class FirstScreenScript : MonoBehaviour {

    public GameObject SignUpScreen;
    public GameObject MainMenuScreen;

    public Text emailText;
    public Text passwordText;



    void Start()
    {
        
    }
	
	// Update is called once per frame
	void Update () {
        

    }

    public void SignUpButtonPressed()
    {
        this.gameObject.SetActive(false);
        SignUpScreen.SetActive(true);
    }

    public void SubmitButtonPressed()
    {

    }

   

    private void Something(String _ceva)
    {
        
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
        MainMenuScreen.SetActive(true);
    }
 
   
}
