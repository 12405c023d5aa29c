/*
 * Plain data shapes: a license with its id, group, product, attribute list, activation key, state,
 * and start, stop and maintenance dates, plus a product description holding just an id and a name.
 */
using System;
using System.Collections.Generic;
using Obtavio.Licensing;

namespace ObtaVio.Models
{
    public class License
    {
        public Guid Id { get; set; }
        public Guid GroupId { get; set; }
        public string GroupName { get; set; }
        public string ProductName { get; set; }
        public List<Obtavio.Licensing.Attribute> Attributes { get; set; }
        public string ActivationKey { get; set; }
        public LicenseState State { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime StopDate { get; set; }
        public bool IsDemoLicense { get; set; }
        public DateTime MaintenanceEndDate { get; set; }
    }
    /// <summary>
    /// The demo form lists these, and DemoProductConverter maps a selected one to its Id.
    /// </summary>
    public class ProductDescription
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
