// Stand-in for AWSSDK.CognitoIdentity's identity-pool credentials (a sign-in service, not rebuilt here):
// it hands out fixed test credentials, which the S3 stand-in (moto) accepts.
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : AWSCredentials
    {
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
        }

        public override ImmutableCredentials GetCredentials() => new ImmutableCredentials("testing", "testing", null);
    }
}
