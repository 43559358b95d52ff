/*
 * Username/password validator whose Validate override is empty and throws for no input.
 */
using System.IdentityModel.Selectors;

namespace ralvaTra.Signum.Server.RemoteControl
{
    public class RemoteUserValidator: UserNamePasswordValidator
    {
        public override void Validate(string userName, string password)
        {
            
        }
    }
}
