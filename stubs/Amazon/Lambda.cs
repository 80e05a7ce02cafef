// Stand-in for AWS Lambda (Amazon.Lambda): an invoke answers at once with an empty JSON payload, no network.
using System.IO;
using System.Text;
using Amazon.Lambda.Model;
using Amazon.Runtime;

namespace Amazon.Lambda
{
	public interface IAmazonLambda
	{
		void InvokeAsync(InvokeRequest request, AmazonServiceCallback<InvokeRequest, InvokeResponse> callback);
	}

	public class AmazonLambdaClient : IAmazonLambda
	{
		public AmazonLambdaClient(AWSCredentials credentials, RegionEndpoint region)
		{
		}

		public void InvokeAsync(InvokeRequest request, AmazonServiceCallback<InvokeRequest, InvokeResponse> callback)
		{
			// Ignores the request: every function answers the same.
			InvokeResponse response = new InvokeResponse { Payload = new MemoryStream(Encoding.UTF8.GetBytes("{}")) };
			callback(new AmazonServiceResult<InvokeRequest, InvokeResponse>(response, null));
		}
	}
}

namespace Amazon.Lambda.Model
{
	public class InvokeRequest
	{
		public string FunctionName { get; set; }
		public string Payload { get; set; }
	}

	public class InvokeResponse
	{
		public MemoryStream Payload { get; set; }
	}
}
