/*
 * Keeps one persistent AWS helper alive in the scene and calls AWS Lambda functions from Unity.
 * Awake and the Instance getter make sure a single instance survives scene loads. Start builds
 * Cognito credentials and a sync manager for the APNortheast2 region, then invokes the helloWorld
 * function. Invoke sends its payload through a lazily built Lambda client and logs the reply or
 * the error when the callback fires.
 */
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.CognitoSync;
using Amazon.CognitoSync.SyncManager;
using Amazon.Runtime;
using Amazon.Lambda;
using Amazon.Lambda.Model;

using System;
using System.Text;
using UnityEngine;

public class AWSManager : MonoBehaviour
{
    static AWSManager _instance = null;

    private CognitoAWSCredentials _credential;
    private CognitoSyncManager _syncManager;

    public string identityPoolID;

    public static AWSManager Instance
    {
        get
        {
            if(_instance == null)
            {
                // If no instance has registered yet, the first AWSManager found in the scene
                // becomes the singleton and is kept across scene loads.
                _instance = (AWSManager)FindObjectOfType(typeof(AWSManager));
                DontDestroyOnLoad(_instance.gameObject);
            }

            return _instance;
        }
    }

    IAmazonLambda _lambda;
    IAmazonLambda LambdaClient
    {
        get
        {
            if(_lambda == null)
            {
                // The client is built once, from whatever _credential holds at first use, so Start
                // must run before the first Invoke.
                _lambda = new AmazonLambdaClient(_credential, RegionEndpoint.APNortheast2);
            }
                
            return _lambda;
        }
    }

    void Awake()
    {
        // The first instance to wake stays, and any later copy, such as one in a newly loaded
        // scene, destroys its own GameObject.
        if (_instance == null)
        {
            DontDestroyOnLoad(this.gameObject);
            _instance = this;
        }
        else if (_instance != this)
        {
            Destroy(this.gameObject);
        }
    }

    public void Invoke(string func, string eventText)
    {
        var lambda = this.LambdaClient;
        
        var request = new InvokeRequest()
        {
            FunctionName = func,
            Payload = eventText
        };

        // The call returns at once; the callback later logs either the response payload decoded as
        // ASCII or the exception.
        lambda.InvokeAsync(request, (response) =>
        {
            if (response.Exception == null)
            {
                Debug.Log(Encoding.ASCII.GetString(response.Response.Payload.ToArray()));
            }
            else
            {
                Debug.Log(response.Exception);
            }
        });
    }

    // Use this for initialization
    void Start()
    {
        Amazon.UnityInitializer.AttachToGameObject(this.gameObject);

        //credential 설정
        _credential = new CognitoAWSCredentials(identityPoolID, RegionEndpoint.APNortheast2);

        //sync manager 초기화
        _syncManager = new CognitoSyncManager(_credential, new AmazonCognitoSyncConfig {
            RegionEndpoint = RegionEndpoint.APNortheast2});

        //function 호출
        Instance.Invoke("helloWorld", "{\"key1\":\"value1\", \"key2\":\"value2\",\"key3\":\"value3\"}");
    }

    private void SyncSuccessCallback(object sender, SyncSuccessEventArgs e)
    {
    }
}
