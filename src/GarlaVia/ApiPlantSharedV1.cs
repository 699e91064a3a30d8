namespace GarlaVia
{
    using System;
    using Newtonsoft.Json;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Digests;
    using Org.BouncyCastle.Crypto.Engines;
    using Org.BouncyCastle.Crypto.Generators;
    using Org.BouncyCastle.Crypto.Modes;
    using Org.BouncyCastle.Crypto.Paddings;

    using SystemText = System.Text;

    /// <summary>API object for shared plants V1.</summary>
    public class ApiPlantSharedV1
    {
        /// <summary>Gets or sets the plant handle.</summary>
        /// <value>Plant handle.</value>
        [JsonProperty("plantHandle")]
        public string PlantHandle { get; set; }

        /// <summary>Gets or sets the name of the plant.</summary>
        /// <value>Plant name.</value>
        [JsonProperty("plantName")]
        public string PlantName { get; set; }

        /// <summary>Gets or sets the type of the plant.</summary>
        /// <value>Plant type.</value>
        [JsonProperty("plantType")]
        public string PlantType { get; set; }

        /// <summary>Gets or sets a value indicating whether or not to show the plant in home.</summary>
        /// <value>Whether or not to show the plant in home.</value>
        [JsonProperty("showInHome")]
        public bool ShowInHome { get; set; }

        /// <summary>Gets or sets the origin.</summary>
        /// <value>Origin.</value>
        [JsonProperty("origin")]
        public string Origin { get; set; }

        /// <summary>Gets or sets the recipient email.</summary>
        /// <value>Email of the recipient.</value>
        [JsonProperty("recipientEmail")]
        public string RecipientEmail { get; set; }

        /// <summary>Gets or sets the recipient given name.</summary>
        /// <value>Given name of the recipient.</value>
        [JsonProperty("recipientGivenName")]
        public string RecipientGivenName { get; set; }

        /// <summary>Gets or sets the recipient last name.</summary>
        /// <value>Last name of the recipient.</value>
        [JsonProperty("recipientLastName")]
        public string RecipientLastName { get; set; }

        /// <summary>Gets or sets a value indicating whether the plant has a PIN.</summary>
        /// <value>Whether the plant has a PIN, true or false.</value>
        [JsonProperty("hasPin")]
        public bool HasPin { get; set; }

        /// <summary>Gets or sets the salt used for encrypting the data.</summary>
        /// <value>Salt used for encrypting the data, Base64 encoded.</value>
        [JsonProperty("salt")]
        public string Salt { get; set; }

        /// <summary>Gets or sets the encrypted device data.</summary>
        /// <value>Encrypted device data, Base64 encoded.</value>
        [JsonProperty("data")]
        public string Data { get; set; }

        /// <summary>Gets or sets the encrypted backup device data.</summary>
        /// <value>Encrypted backup device data, Base64 encoded.</value>
        [JsonProperty("dataBackup")]
        public string DataBackup { get; set; }

        /// <summary>Gets or sets the home settings.</summary>
        /// <value>Home settings.</value>
        [JsonProperty("homeSettings")]
        public string HomeSettings { get; set; }

        /// <summary>Gets or sets the mobile token of the recipient's device.</summary>
        /// <value>Mobile token of the recipient's device.</value>
        [JsonProperty("mobileToken")]
        public string MobileToken { get; set; }

        /// <summary>Gets or sets a value indicating if the user is a master or not.</summary>
        /// <value>True or false if the user is a master or not.</value>
        [JsonProperty("isMaster")]
        public bool IsMaster { get; set; }

        /// <summary>Gets or sets a value indicating if the user is an administrator or not.</summary>
        /// <value>True or false if the user is an administrator or not.</value>
        [JsonProperty("isAdmin")]
        public bool IsAdmin { get; set; }

        /// <summary>Encodes the data (plaintext) to the Data and Salt members of this object.</summary>
        ///
        /// <param name="data">Plaintext.</param>
        /// <param name="secret">Secret used to encrypt the plaintext.</param>
        /// <param name="salt">Salt.</param>
        public void EncodeData(string data, string secret, byte[] salt)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (secret == null)
            {
                throw new ArgumentNullException("secret");
            }

            if (salt == null)
            {
                throw new ArgumentNullException("salt");
            }

            // The plaintext is encrypted as UTF-8 bytes and DecodeData reads the result back as
            // UTF-8, so both sides must keep the same encoding.
            var input = SystemText.Encoding.UTF8.GetBytes(data);
            var parameters = this.GenerateParameters(secret, salt);
            // PaddedBufferedBlockCipher pads with PKCS7 by default, so any input length is
            // accepted, including an empty string.
            var cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new AesEngine()));
            cipher.Init(true, parameters);
            // Padding rounds the output up to whole 16-byte blocks and adds a full block when the
            // input is already aligned: 20 bytes give 32, 16 bytes give 32, 0 bytes give 16.
            var output = new byte[cipher.GetOutputSize(input.Length)];
            int size1 = cipher.ProcessBytes(input, output, 0);
            int size2 = cipher.DoFinal(output, size1);

            Salt = Convert.ToBase64String(salt);
            // Only the bytes actually produced (size1 + size2) are encoded, not the whole buffer.
            Data = Convert.ToBase64String(output, 0, size1 + size2);
            // After encoding, DataBackup always holds the same ciphertext as Data.
            DataBackup = Data;
        }

        /// <summary>Decodes the Data and Salt members (ciphertext) into plaintext.</summary>
        ///
        /// <param name="secret">Secret used to decrypt the ciphertext.</param>
        ///
        /// <returns>Decrypted data, or null if decryption fails.</returns>
        public string DecodeData(string secret)
        {
            if (secret == null)
            {
                throw new ArgumentNullException("secret");
            }

            // Base64 decoding runs outside the try block, so a null or malformed Salt or Data
            // throws instead of returning null.
            byte[] salt = Convert.FromBase64String(Salt);
            byte[] input = Convert.FromBase64String(Data);
            var parameters = this.GenerateParameters(secret, salt);
            var cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new AesEngine()));
            cipher.Init(false, parameters);
            // For decryption this size is only an upper bound. DoFinal removes the padding, so the
            // real length comes from size1 + size2.
            var output = new byte[cipher.GetOutputSize(input.Length)];
            int size1 = cipher.ProcessBytes(input, output, 0);
            int size2;

            // DoFinal throws when the padding check fails, which is what a wrong secret or damaged
            // data usually causes. That case is reported as null rather than as an exception.
            try
            {
                size2 = cipher.DoFinal(output, size1);
            }
            catch
            {
                return null;
            }

            return SystemText.Encoding.UTF8.GetString(output, 0, size1 + size2);
        }

        /// <summary>Generate parameters for the cipher. Input: secret, output: cipher parameters.</summary>
        ///
        /// <param name="secret">The secret.</param>
        /// <param name="salt">  The salt.</param>
        ///
        /// <returns>Parameters for the cipher.</returns>
        private ICipherParameters GenerateParameters(string secret, byte[] salt)
        {
            // This is the same derivation as ApiService.GenerateParameters. Changing the digest,
            // the iteration count or the key size here makes earlier ciphertext undecodable.
            var secretBytes = PbeParametersGenerator.Pkcs5PasswordToBytes(secret.ToCharArray());
            var pbe = new Pkcs5S1ParametersGenerator(new Sha1Digest());
            pbe.Init(secretBytes, salt, 20);
            // The 128-bit key must not exceed the 160-bit SHA-1 output, because this generator
            // cannot derive a longer key.
            return pbe.GenerateDerivedParameters(128);
        }
    }
}
