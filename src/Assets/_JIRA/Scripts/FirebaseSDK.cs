/*
 * Brings Firebase up once for the app, exposing the database root and auth object that CoreUser
 * uses and forwarding each auth state change to CoreUser.AuthStateChanged. Start checks
 * dependencies and repairs them first when needed, then either initializes or marks the state
 * FAILED and ends remote config loading.
 */
using System;
using Facebook.Unity;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using UnityEngine;
using UnityEngine.SceneManagement;
using Firebase.Messaging;
using Firebase.RemoteConfig;

public class FirebaseSDK : MonoBehaviour {
    /// <summary>
    /// Starts at INIT; READY is set before setup is attempted, so it stays READY even when setup
    /// throws.
    /// </summary>
    public static FirebaseStatus firebaseStatus;
    public static FirebaseSDK instance = null;
    public DatabaseReference db;
    public FirebaseAuth auth;

    public enum FirebaseStatus {
        INIT, READY, FAILED
    }

    private void Awake() {
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else if (instance != null) {
            Destroy(this.gameObject);
        }
    }

    void Start () {
        DependencyStatus status = FirebaseApp.CheckDependencies();
        if (status != DependencyStatus.Available) {
            // ContinueWith has no scheduler here, so this continuation can run off the main
            // thread.
            FirebaseApp.FixDependenciesAsync().ContinueWith(task => {
                status = FirebaseApp.CheckDependencies();
                if (status == DependencyStatus.Available) {
                    InitializeFirebase();
                } else {
                    firebaseStatus = FirebaseStatus.FAILED;
                    RemoteCfg.instance.EndLoad();
                }
            });
        }
        else {
            InitializeFirebase();
        }
    }

    protected virtual void InitializeFirebase() {
        firebaseStatus = FirebaseStatus.READY;
        try {
            db = FirebaseDatabase.DefaultInstance.RootReference;
            auth = FirebaseAuth.DefaultInstance;
            auth.StateChanged += AuthStateChanged;
            FirebaseMessaging.TokenReceived += OnTokenReceived;
            FirebaseMessaging.MessageReceived += OnMessageReceived;
            RemoteCfg.instance.LoadRemoteConfig();
        }
        catch (Exception) {
            RemoteCfg.instance.EndLoad();
        }
    }

    public void OnTokenReceived(object sender, TokenReceivedEventArgs token) {
    }

    public void OnMessageReceived(object sender, MessageReceivedEventArgs e) {
    }

    #region FireBase
    /// <summary>
    /// Fires on sign-in and sign-out; CoreUser's own guard decides whether anything happens.
    /// </summary>
    void AuthStateChanged(object sender, System.EventArgs eventArgs) {
        CoreUser.instance.AuthStateChanged();
    }
    #endregion

}
