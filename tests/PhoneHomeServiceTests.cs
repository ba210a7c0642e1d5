/*
 * Covers two parts of the phone home service. One is JSON parsing that keeps serialized type names
 * but refuses a type from an assembly outside its allowed list. The other is the conversion of an
 * incoming instance onto a stored record.
 */
using Common.PhoneHomeService.BusinessLogic.Implementations.Entity;
using Common.PhoneHomeService.BusinessLogic.Models;
using Common.PhoneHomeService.Implementations.Models.Request.Base;
using Common.PhoneHomeService.Implementations.Models.Request.TelriLinPc;
using Common.PhoneHomeService.Implementations.Utilities;
using Common.PhoneHomeService.Interfaces.Models.Request.Base;
using Xunit;

namespace RCM.Tests
{
    public class PhoneHomeServiceTests
    {
        /// <summary>A type Json.NET could fill in place of the instance information, from an assembly not on the list.</summary>
        public class ForeignInstanceInformation : IInstanceInformation
        {
            public string InstanceVersion { get; set; }
            public string InstanceId { get; set; }
        }

        [Fact]
        public void JsonUtilitiesAcceptsListedTypeAndRefusesOthers()
        {
            var request = new ModelRequest();
            request.Instances.Add(new ModelInstance
            {
                InstanceType = 24,
                Id1 = "A1",
                InstanceInformation = new ModelInstanceInformationTelriLinPc { InstanceVersion = "1.2.3", InstallType = "Full" }
            });
            var json = request.GetJsonString();
            var jsonUtilities = new JsonUtilities();

            var parsed = jsonUtilities.StringToObject<ModelRequest>(json);
            var information = Assert.IsType<ModelInstanceInformationTelriLinPc>(Assert.Single(parsed.Instances).InstanceInformation);
            Assert.Equal("Full", information.InstallType);

            // The serialized JSON names the concrete instance information type together with its
            // assembly. Swapping that name for the test's own type keeps the JSON valid but points
            // it at a refused type, so parsing returns null instead of an object.
            var listedName = typeof(ModelInstanceInformationTelriLinPc).FullName + ", Common.PhoneHomeService";
            Assert.Contains(listedName, json);
            var foreign = json.Replace(listedName, typeof(ForeignInstanceInformation).AssemblyQualifiedName);
            Assert.Null(jsonUtilities.StringToObject<ModelRequest>(foreign));
        }

        [Fact]
        public void ConverterStampsNewRequestButNotUpdatedWhenOnlyRawDataChanges()
        {
            var instance = new ModelInstance { InstanceType = 24, Id1 = "A1" };
            instance.InstanceInformation.InstanceVersion = "1.2.3";
            // The stored version equals the incoming one while RawData differs, so only raw data
            // changes. The converter then stamps NewRequest, leaves Updated null and copies the
            // instance's JSON into RawData.
            var stored = new ModelPhoneHomeData { Id = 7, InstanceVersion = "1.2.3", RawData = "{}" };

            new EntityToModelConverters().ConvertModelInstanceToPhdEntity(instance, stored);

            Assert.NotNull(stored.NewRequest);
            Assert.Null(stored.Updated);
            Assert.Equal(instance.GetJsonString(), stored.RawData);
        }
    }
}
