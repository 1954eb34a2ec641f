/*
 * First migration. Up creates the queued document table and Down drops it. The target model
 * records the schema as it stood after this step, which matches the snapshot entry for entry.
 */
using System;
using Calnorel.AlcoAgent.Proxy.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Calnorel.AlcoAgent.Proxy.Migrations
{
    [DbContext(typeof(AgentDataContext))]
    [Migration("20211012205538_Initial_migration")]
    public class Initial_migration : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Five columns, none nullable. The file name is the key, both type strings are
            // required, the incoming flag is stored as INTEGER and the creation time as TEXT.
            migrationBuilder.CreateTable(
                name: "QueuedDocuments",
                columns: table => new
                {
                    FileName = table.Column<string>(type: "TEXT", nullable: false),
                    ContentType = table.Column<string>(type: "TEXT", nullable: false),
                    EgaisDocumentType = table.Column<string>(type: "TEXT", nullable: false),
                    IsIncoming = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The primary key constraint on the file name column is named
                    // PK_QueuedDocuments, so inserting a duplicate name fails.
                    table.PrimaryKey("PK_QueuedDocuments", x => x.FileName);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also deletes every queued record in it, so rolling this migration
            // back empties the queue.
            migrationBuilder.DropTable(
                name: "QueuedDocuments");
        }

        /// <summary>
        /// Holds the model as this migration leaves it, which EF Core uses as the baseline when it
        /// works out the changes for a later migration.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder.HasAnnotation("ProductVersion", "5.0.10");

            modelBuilder.Entity("Calnorel.AlcoAgent.Proxy.Domain.QueuedDocument", b =>
            {
                b.Property<string>("FileName")
                    .HasColumnType("TEXT");

                b.Property<string>("ContentType")
                    .IsRequired()
                    .HasColumnType("TEXT");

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
