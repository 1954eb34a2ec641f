/*
 * Migration snapshot of the model. The EF Core tooling compares it with the current model to work
 * out what the next migration must change. It records one entity with five properties, keyed by
 * file name.
 */
using System;
using Calnorel.AlcoAgent.Proxy.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Calnorel.AlcoAgent.Proxy.Migrations
{
    [DbContext(typeof(AgentDataContext))]
    class AgentDataContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            modelBuilder.HasAnnotation("ProductVersion", "5.0.10");

            modelBuilder.Entity("Calnorel.AlcoAgent.Proxy.Domain.QueuedDocument", b =>
            {
                b.Property<string>("FileName")
                    .HasColumnType("TEXT");

                // IsRequired makes the column non-nullable.
                b.Property<string>("ContentType")
                    .IsRequired()
                    .HasColumnType("TEXT");

                // The DateTime property is stored in a TEXT column, and the bool below is stored
                // in an INTEGER column.
                b.Property<DateTime>("CreatedOn")
                    .HasColumnType("TEXT");

                b.Property<string>("EgaisDocumentType")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<bool>("IsIncoming")
                    .HasColumnType("INTEGER");

                b.HasKey("FileName");

                b.ToTable("QueuedDocuments");
            });
        }
    }
}
